// Stands in for the POS API (the real server is not in this project): customers, with invoice count, total spend,
// last purchase and loyalty points (one point per 100 spent) taken from the stored invoices.
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    public List<CustomerUpsertDto> Customers { get; } = [];

    public List<CustomerDto> CustomersOf(StoreUser user)
        => Scoped(Customers, user).OrderBy(c => c.Name).Select(c => CustomerView(user, c)).ToList();

    private CustomerDto CustomerView(StoreUser user, CustomerUpsertDto customer)
    {
        var invoices = Scoped(Invoices, user).Where(r => r.CustomerId == customer.Id).Select(r => r.Invoice).ToList();
        var spend = invoices.Sum(i => i.IsSalesReturn ? -i.GrandTotal : i.GrandTotal);
        return new CustomerDto
        {
            Id = customer.Id, Name = customer.Name, PhoneNumber = customer.PhoneNumber, Email = customer.Email, Address = customer.Address,
            Gstin = customer.Gstin, LegalName = customer.LegalName, PlaceOfSupply = customer.PlaceOfSupply,
            DateOfBirth = customer.DateOfBirth, AnniversaryDate = customer.AnniversaryDate, IsActive = customer.IsActive,
            InvoiceCount = invoices.Count(i => !i.IsSalesReturn), TotalSpend = spend, LoyaltyPoints = (int)Math.Max(0, Math.Floor(spend / 100)),
            LastPurchaseAt = invoices.Where(i => !i.IsSalesReturn).Select(i => (DateTime?)i.InvoiceDate).Max()
        };
    }

    public CustomerDto SaveCustomer(StoreUser user, int id, CustomerUpsertDto model)
    {
        Validate(model);
        if (string.IsNullOrWhiteSpace(model.Name)) throw new ApiProblemException("Customer name is required.");
        var customer = id == 0 ? Own(new CustomerUpsertDto { Id = NextId<CustomerUpsertDto>() }, TenantOf(user)) : Find(Customers, user, c => c.Id == id, $"Customer {id}");
        customer.Name = model.Name.Trim();
        customer.PhoneNumber = model.PhoneNumber.Trim();
        customer.Email = model.Email.Trim();
        customer.Address = model.Address.Trim();
        customer.Gstin = model.Gstin.Trim().ToUpperInvariant();
        customer.LegalName = model.LegalName.Trim();
        customer.PlaceOfSupply = model.PlaceOfSupply.Trim();
        customer.DateOfBirth = model.DateOfBirth;
        customer.AnniversaryDate = model.AnniversaryDate;
        customer.IsActive = model.IsActive;
        if (id == 0) Customers.Add(customer);
        return CustomerView(user, customer);
    }

    public void DeleteCustomer(StoreUser user, int id) => Customers.Remove(Find(Customers, user, c => c.Id == id, $"Customer {id}"));
}
