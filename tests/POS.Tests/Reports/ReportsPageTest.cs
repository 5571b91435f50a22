/*
 * Base for the report page tests. It builds, through the API clients rather than the UI, the small
 * day of trading that the reports read. SellAsync must run first: it signs in and sets OutletId,
 * Paneer and Coffee, which CompleteGrnAsync and the derived tests use. Each create helper asserts
 * success with the API's error message, so a failing setup stops at the call that failed. TextOf
 * and Words flatten rendered elements into single-line strings that tests compare whole.
 */
using AngleSharp.Dom;
using Bunit;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Reports;

/// <summary>Creates, through the project's API clients, the bills and purchases the report pages read.</summary>
public abstract class ReportsPageTest : PosPageTest
{
    /// <summary>
    /// Paneer, Coffee and OutletId are set by SellAsync and stay null or 0 until it runs.
    /// </summary>
    protected ProductDto Paneer { get; private set; } = null!;
    protected ProductDto Coffee { get; private set; } = null!;
    protected int OutletId { get; private set; }

    /// <summary>
    /// Paneer Tikka (HSN 2106, 5%, cost 100) and Cold Coffee (HSN 2202, 18%, cost 40), tax-exclusive bills:
    /// INV-000001 to a GST-registered customer, 2 paneer + 3 coffee = 700 + 74 tax = 774 cash;
    /// INV-000002 with coupon SAVE50, 1 paneer + 1 coffee = 300 - 50 + 28 tax = 278 UPI;
    /// INV-000003 returns 1 coffee of INV-000001 = 100 + 18 tax = 118 refunded in cash.
    /// </summary>
    protected async Task SellAsync()
    {
        await SignInAsync();
        // The owner's first outlet; every bill and GRN here is made for it.
        OutletId = (await Service<OwnerAdminApiClient>().GetOutletsAsync()).Data!.First().Id;
        var category = await Service<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = "Kitchen" });
        Paneer = await ProductAsync(new ProductUpsertDto { Name = "Paneer Tikka", CategoryId = category.Id, SellingPrice = 200, PurchasePrice = 100, TaxRate = 5, HsnCode = "2106", IsActive = true });
        Coffee = await ProductAsync(new ProductUpsertDto { Name = "Cold Coffee", CategoryId = category.Id, SellingPrice = 100, PurchasePrice = 40, TaxRate = 18, HsnCode = "2202", IsActive = true });
        var customer = (await Service<CustomersApiClient>().SaveAndReturnAsync(new CustomerUpsertDto
        {
            Name = "Acme Traders", PhoneNumber = "9000000001", Gstin = "29AAACA1234A1Z5", LegalName = "Acme Traders Pvt Ltd", PlaceOfSupply = "Karnataka"
        })).Data!;
        // The coupon needs a subtotal of 200. The second bill's 300 qualifies.
        await Service<OwnerAdminApiClient>().SaveDiscountCouponAsync(new DiscountCouponUpsertDto { Code = "SAVE50", Name = "Fifty off", Value = 50, MinimumSubtotal = 200 });

        // Kept so the return bill can name it as its original. Tax 74 is 2 × 200 × 5% = 20 plus 3
        // × 100 × 18% = 54.
        var first = await InvoiceAsync(new CreateInvoiceDto
        {
            OutletId = OutletId, CustomerId = customer.Id, Tax = 74, Payments = [new CreateInvoicePaymentDto { Amount = 774, Method = PaymentMethod.Cash }],
            Items = [Line(Paneer, 2), Line(Coffee, 3)]
        });
        // Tax 28 is 200 × 5% = 10 plus 100 × 18% = 18, taken on the prices before the 50 coupon.
        await InvoiceAsync(new CreateInvoiceDto
        {
            OutletId = OutletId, Tax = 28, Discount = 50, CouponCode = "SAVE50", CouponName = "Fifty off",
            Payments = [new CreateInvoicePaymentDto { Amount = 278, Method = PaymentMethod.Upi }], Items = [Line(Paneer, 1), Line(Coffee, 1)]
        });
        // Returns one coffee of the first bill: 100 plus 18% tax gives the 118 refund.
        await InvoiceAsync(new CreateInvoiceDto
        {
            OutletId = OutletId, IsSalesReturn = true, OriginalInvoiceId = first.Id, Tax = 18, RefundMethod = PaymentMethod.Cash, RefundAmount = 118,
            Items = [Line(Coffee, 1)]
        });
    }

    /// <summary>
    /// Each call saves a new supplier. The GST type and tax rate are copied from the product, and
    /// OutletId must already be set by SellAsync.
    /// </summary>
    protected async Task<GrnDetailDto> CompleteGrnAsync(string supplierName, string gstin, string invoiceNumber, ProductDto product, int quantity, decimal unitCost)
    {
        var grns = Service<GrnApiClient>();
        var supplier = (await grns.SaveSupplierAsync(new SupplierUpsertDto { Name = supplierName, Gstin = gstin })).Data!;
        var grn = await grns.CompleteAsync(new GrnUpsertDto
        {
            OutletId = OutletId, SupplierId = supplier.Id, SupplierInvoiceNumber = invoiceNumber, GstType = product.GstType,
            Lines = [new GrnLineUpsertDto { ProductId = product.Id, Quantity = quantity, UnitCost = unitCost, TaxRate = product.TaxRate }]
        });
        Assert.True(grn.IsSuccess, grn.ErrorMessage);
        return grn.Data!;
    }

    /// <summary>Creates, as the owner, a role with these permissions and a staff user in it, then signs that user in (PIN: the phone's last four digits).</summary>
    protected async Task SignInStaffAsync(string roleName, params string[] permissions)
    {
        // The owner signs in first, because only the owner creates the role and the staff user.
        await SignInAsync();
        var admin = Service<OwnerAdminApiClient>();
        // The role code is the upper-cased name, for example "Sales manager" becomes "SALES
        // MANAGER".
        var role = (await admin.SaveRoleAsync(new RoleUpsertDto { Code = roleName.ToUpperInvariant(), Name = roleName, PermissionCodes = [.. permissions] })).Data!;
        await admin.SaveStaffUserAsync(new StaffUserUpsertDto { FullName = "Sam Staff", PhoneNumber = "9111111234", RoleId = role.Id });
        // Signs in as the new staff user, using "1234", the last four digits of the phone.
        await SignInAsync("9111111234", "1234");
    }

    /// <summary>The text of each match, elements apart by a space (as a browser lays out table cells and blocks), the matches apart by " | ".</summary>
    protected static string TextOf<T>(IRenderedComponent<T> cut, string selector) where T : Microsoft.AspNetCore.Components.IComponent
        => string.Join(" | ", cut.FindAll(selector).Select(e => string.Join(" ", Words(e).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))));

    /// <summary>
    /// Text nodes are kept as they are, and every element is padded with spaces so that
    /// neighbouring cells do not merge. For example, &lt;td&gt;2&lt;/td&gt;&lt;td&gt;₹30&lt;/td&gt;
    /// becomes " 2  ₹30 ", which TextOf collapses to "2 ₹30".
    /// </summary>
    private static string Words(INode node) => node is IText text ? text.Data : " " + string.Concat(node.ChildNodes.Select(Words)) + " ";

    /// <summary>
    /// The first element whose text contains the given text in any case is clicked, so a broader
    /// match earlier on the page wins.
    /// </summary>
    protected static Task ClickAsync<T>(IRenderedComponent<T> cut, string selector, string text) where T : Microsoft.AspNetCore.Components.IComponent
        => cut.FindAll(selector).First(e => e.TextContent.Contains(text, StringComparison.OrdinalIgnoreCase)).ClickAsync(new());

    private async Task<ProductDto> ProductAsync(ProductUpsertDto product)
    {
        var saved = await Service<ProductsApiClient>().SaveAndReturnAsync(product);
        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        return saved.Data!;
    }

    private async Task<InvoiceDetailDto> InvoiceAsync(CreateInvoiceDto request)
    {
        var invoice = await Service<InvoicesApiClient>().CreateAsync(request);
        Assert.True(invoice.IsSuccess, invoice.ErrorMessage);
        return invoice.Data!;
    }

    /// <summary>
    /// Each line is priced at the product's selling price.
    /// </summary>
    private static CreateInvoiceItemDto Line(ProductDto product, int quantity)
        => new() { ProductId = product.Id, Quantity = quantity, UnitPrice = product.SellingPrice };
}
