/*
 * Holds bUnit tests of the customers page, signed in against an in-process API. They cover the
 * summary tiles and search, adding a customer with a required name, editing without losing GST
 * details, delete rules, and API error messages. Customers are seeded and billed through the API
 * clients. Rows are compared as whitespace-collapsed text, and some assertions read the API's
 * PosStore directly.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Tests.Products;
using PosApi;

namespace POS.Tests.Customers;

public class CustomersPageTests : CatalogPageTest
{
    [Fact]
    public async Task The_list_shows_the_totals_tiles_and_is_searched()
    {
        await SignInAsync();
        // The first customer is billed one invoice of 480, which at 1 point per ₹100 earns 4
        // points. The second customer is saved inactive with no sales.
        await BillAsync((await SaveAsync(new() { Name = "Asha Rao", PhoneNumber = "9000011111", Email = "asha@example.com" })).Id, 480);
        await SaveAsync(new() { Name = "Ravi Kumar", PhoneNumber = "9000022222", IsActive = false });
        var cut = RenderCustomersPage(2);

        // The tiles read: 2 customers with 1 active, 4 points at the earning rate, and ₹480.00 of
        // paid sales.
        Assert.Equal("2 1 active | 4 1 point per ₹100.00 | ₹480.00 paid customer sales",
            string.Join(" | ", cut.FindAll(".customer-kpi-grid > div").Select(tile => $"{tile.QuerySelector("strong")!.TextContent} {tile.QuerySelector("small")!.TextContent}")));
        // The last-sale column shows today's local date for the billed customer, and "No sale" for
        // the other one.
        Assert.Equal([$"Asha Rao 9000011111 asha@example.com 4 pts ₹480.00 {DateTime.UtcNow.ToLocalTime():dd MMM yyyy} Active", "Ravi Kumar 9000022222 0 pts ₹0.00 No sale Inactive"], RowTexts(cut));

        // "2222" matches only the second customer's phone number.
        cut.Find("input[placeholder='Search by name, phone, or email']").Change("2222");
        cut.WaitForAssertion(() => Assert.Equal(["Ravi Kumar 9000022222 0 pts ₹0.00 No sale Inactive"], RowTexts(cut)));
    }

    [Fact]
    public async Task A_customer_is_added_with_a_required_name_and_edited()
    {
        await SignInAsync();
        var cut = RenderCustomersPage(0);
        Click(cut, "Add customer");
        // Saving the empty dialog must show "Required" under the customer name.
        Click(Dialogs, "Save");
        Dialogs.WaitForAssertion(() => Assert.Contains("Required", Field(Dialogs, "Customer name").TextContent));

        Type(Dialogs, "Customer name", "Asha Rao");
        Type(Dialogs, "Phone number", "9000011111");
        Type(Dialogs, "Email", "asha@example.com");
        Type(Dialogs, "Address", "12 MG Road");
        // The GSTIN is typed in lower case and expected to be stored upper-cased.
        Type(Dialogs, "GSTIN", "29abcde1234f1z5");
        Type(Dialogs, "Legal business name", "Asha Traders");
        Type(Dialogs, "Place of supply", "Karnataka");
        // Sets the date of birth by invoking the first date picker's DateChanged callback, instead
        // of typing into the picker.
        await Dialogs.InvokeAsync(() => Dialogs.FindComponents<MudDatePicker>()[0].Instance.DateChanged.InvokeAsync(new DateTime(1990, 5, 4)));
        Click(Dialogs, "Save");
        cut.WaitForAssertion(() => Assert.Equal(["Asha Rao 9000011111 asha@example.com 0 pts ₹0.00 No sale 12 MG Road Active"], RowTexts(cut)));
        var stored = Assert.Single(Api.Services.GetRequiredService<PosStore>().Customers);
        Assert.Equal(("Asha Rao", "9000011111", "asha@example.com", "12 MG Road", "29ABCDE1234F1Z5", "Asha Traders", "Karnataka", new DateTime(1990, 5, 4)),
            (stored.Name, stored.PhoneNumber, stored.Email, stored.Address, stored.Gstin, stored.LegalName, stored.PlaceOfSupply, stored.DateOfBirth));

        Settle();
        // The first row button opens the edit dialog.
        Row(cut, "Asha Rao").QuerySelectorAll("button")[0].Click();
        Type(Dialogs, "Email", "asha.rao@example.com");
        Click(Dialogs, "Save");
        cut.WaitForAssertion(() => Assert.Equal(["Asha Rao 9000011111 asha.rao@example.com 0 pts ₹0.00 No sale 12 MG Road Active"], RowTexts(cut)));
        Assert.Equal("asha.rao@example.com", Assert.Single((await Service<CustomersApiClient>().GetAllAsync()).Data!).Email);
    }

    [Fact]
    public async Task Editing_only_the_phone_keeps_the_GST_details()
    {
        await SignInAsync();
        await SaveAsync(new() { Name = "Acme Foods", Gstin = "29AAACA1234A1Z5", LegalName = "Acme Foods Pvt Ltd", PlaceOfSupply = "Maharashtra" });
        var cut = RenderCustomersPage(1);

        Row(cut, "Acme Foods").QuerySelectorAll("button")[0].Click();
        Type(Dialogs, "Phone number", "9000044444");
        Click(Dialogs, "Save");

        cut.WaitForAssertion(() => Assert.Contains("9000044444", Row(cut, "Acme Foods").TextContent));
        var stored = Assert.Single(Api.Services.GetRequiredService<PosStore>().Customers);
        // Only the phone number was changed, so the stored GSTIN, legal name and place of supply
        // must come through the edit unchanged.
        Assert.Equal(("29AAACA1234A1Z5", "Acme Foods Pvt Ltd", "Maharashtra"), (stored.Gstin, stored.LegalName, stored.PlaceOfSupply));
    }

    [Fact]
    public async Task A_customer_without_invoices_is_deleted_and_one_with_invoices_cannot_be()
    {
        await SignInAsync();
        await BillAsync((await SaveAsync(new() { Name = "Asha Rao" })).Id, 240);
        await SaveAsync(new() { Name = "Ravi Kumar" });
        var cut = RenderCustomersPage(2);

        // The second row button deletes, and it is disabled for a customer who has invoices.
        Assert.True(Row(cut, "Asha Rao").QuerySelectorAll("button")[1].HasAttribute("disabled"));
        Row(cut, "Ravi Kumar").QuerySelectorAll("button")[1].Click();

        cut.WaitForAssertion(() => Assert.Equal(["Asha Rao"], cut.FindAll(".customer-data-table tbody tr td:first-child").Select(td => td.TextContent)));
        Assert.Equal("Customer deleted.", SnackbarText);
        Assert.Equal("Asha Rao", Assert.Single((await Service<CustomersApiClient>().GetAllAsync()).Data!).Name);
    }

    [Fact]
    public async Task A_refused_save_or_delete_shows_the_API_message_and_the_page_goes_on()
    {
        await SignInAsync();
        var kiran = await SaveAsync(new() { Name = "Kiran Das" });
        var joseph = await SaveAsync(new() { Name = "Joseph Mathew" });
        var cut = RenderCustomersPage(2);
        // Both customers are deleted behind the page's back, so its rows are stale and both the
        // delete and the edit come back "not found".
        await Service<CustomersApiClient>().DeleteAsync(kiran.Id);
        await Service<CustomersApiClient>().DeleteAsync(joseph.Id);

        Row(cut, "Kiran Das").QuerySelectorAll("button")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal($"Customer {kiran.Id} was not found.", SnackbarText));
        Settle();
        Row(cut, "Joseph Mathew").QuerySelectorAll("button")[0].Click();
        Type(Dialogs, "Phone number", "9000033333");
        Click(Dialogs, "Save");
        // Only the last snackbar after splitting on " | " is checked, since the earlier delete
        // message may still be part of the text.
        cut.WaitForAssertion(() => Assert.Contains($"Customer {joseph.Id} was not found.", SnackbarText.Split(" | ")[^1]));

        Click(cut, "Reload");
        // After a reload the emptied list shows its "No customers found" message.
        cut.WaitForAssertion(() => Assert.Contains("No customers found", cut.Find(".customer-data-table").TextContent));
    }

    private IRenderedComponent<CustomersPage> RenderCustomersPage(int customers)
    {
        RenderAllProviders();
        var cut = Render<CustomersPage>();
        // Waits for at least a second render with the first tile showing the expected count, so
        // the customer data has loaded before the test goes on.
        cut.WaitForAssertion(() => Assert.True(cut.RenderCount >= 2 && cut.Find(".customer-kpi-grid strong").TextContent == customers.ToString()));
        return cut;
    }

    private static IElement Row(IRenderedComponent<CustomersPage> cut, string name)
        => cut.FindAll(".customer-data-table tbody tr").First(row => row.TextContent.Contains(name));

    private static List<string> RowTexts(IRenderedComponent<CustomersPage> cut)
        => cut.FindAll(".customer-data-table tbody tr").Select(row => string.Join(" ", row.TextContent.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))).ToList();

    private async Task<CustomerDto> SaveAsync(CustomerUpsertDto customer) => (await Service<CustomersApiClient>().SaveAndReturnAsync(customer)).Data!;

    /// <summary>
    /// Each call creates another category and a product priced at the amount. It then bills one
    /// unit, fully paid, to the customer, and fails the test with the API's error message if the
    /// invoice is refused.
    /// </summary>
    private async Task BillAsync(int customerId, decimal amount)
    {
        var category = await Service<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = "Starters" });
        var product = (await Service<ProductsApiClient>().SaveAndReturnAsync(new ProductUpsertDto { Name = "Paneer Tikka", CategoryId = category.Id, SellingPrice = amount })).Data!;
        var bill = await Service<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
        {
            CustomerId = customerId, AmountPaid = amount, Items = [new CreateInvoiceItemDto { ProductId = product.Id, Quantity = 1, UnitPrice = amount }]
        });
        Assert.True(bill.IsSuccess, bill.ErrorMessage);
    }
}
