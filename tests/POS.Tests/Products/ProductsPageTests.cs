/*
 * Tests the products page against data placed straight into an outlet. ImportAsync sends rows
 * built by Row through the bulk-import API, bypassing the UI, and asserts that every row was
 * created. Each test then renders the page and drives it the way a user does: through labelled
 * fields, buttons and dialogs. Together the tests cover the header counts, search, filters,
 * sorting and paging, switching client and outlet as the platform user, adding, editing and
 * deleting through dialogs, and API refusals shown in the snackbar without breaking the page.
 */
using Bunit;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Products;

public class ProductsPageTests : CatalogPageTest
{
    [Fact]
    public async Task The_catalogue_shows_its_counts_and_is_searched_filtered_sorted_and_paged()
    {
        var outletId = await SeedCatalogAsync();
        // Six products: Cold Coffee has two variants and Paneer Tikka is the only quick item.
        await ImportAsync(outletId, Row("Cold Coffee", "Beverages", 90, ["Regular", "Large"]), Row("Lemon Soda", "Beverages", 40), Row("Masala Chai", "Beverages", 25),
            Row("Paneer Tikka", "Starters", 220, quick: true), Row("Samosa", "Starters", 20), Row("Veg Cutlet", "Starters", 60));
        var cut = RenderProductsPage();
        // Whitespace is stripped, so labels and values run together. There are 6 products in 2
        // categories, 2 variants (both Cold Coffee's), and 6 tracked items because Row sets
        // TrackStock on every product.
        Assert.Equal("Products6Categories2Variants2Tracked6", string.Concat(cut.Find(".products-hero-metrics-v2").TextContent.Where(c => !char.IsWhiteSpace(c))));

        // The search also matches variant names: "large" finds Cold Coffee only through its Large
        // variant.
        cut.Find("input[placeholder='Search by product name, barcode, or variant']").Input("large");
        cut.WaitForAssertion(() => Assert.Equal("Cold Coffee", Names(cut)));
        // The list has just re-rendered, so Settle runs before the search input is looked up
        // again.
        Settle();
        cut.Find("input[placeholder='Search by product name, barcode, or variant']").Input("");
        Pick(cut, "Category", "Starters");
        // With no sort chosen, the Starters show in reverse of their import order.
        cut.WaitForAssertion(() => Assert.Equal("Veg Cutlet, Samosa, Paneer Tikka", Names(cut)));
        Pick(cut, "View", "Quick items");
        // The filters combine: Category Starters together with Quick items leaves only Paneer
        // Tikka.
        cut.WaitForAssertion(() => Assert.Equal("Paneer Tikka", Names(cut)));
        // Clears the category through the field's clear button, so all categories count again.
        Field(cut, "Category").QuerySelector(".mud-input-clear-button")!.Click();
        Pick(cut, "View", "All products");
        Pick(cut, "Sort by", "Name A-Z");
        Pick(cut, "Rows", "5");
        // Page 1 of 5 rows in name order. The sixth product, Veg Cutlet, is left for the next
        // page.
        cut.WaitForAssertion(() => Assert.Equal("Cold Coffee, Lemon Soda, Masala Chai, Paneer Tikka, Samosa", Names(cut)));
        Click(cut, "Next");
        cut.WaitForAssertion(() => Assert.Equal("Veg Cutlet", Names(cut)));
        // Page 2 holds only the sixth of six products, hence "6-6".
        Assert.Equal("Showing 6-6 of 6 products", cut.Find(".product-list-footer span").TextContent);
    }

    [Fact]
    public async Task The_super_admin_switches_client_and_outlet()
    {
        // Signs in as the platform user, who can switch clients. The existing single outlet
        // belongs to the seeded client.
        await SignInAsync("platform", "Platform@123");
        var admin = Service<OwnerAdminApiClient>();
        var main = (await admin.GetOutletsAsync()).Data!.Single();
        // A second client with two outlets, so both a client switch and an outlet switch can be
        // seen.
        var green = (await admin.SaveClientAsync(new ClientTenantUpsertDto { Code = "GREEN", Name = "Green Grocers", IsActive = true })).Data!;
        var bazaar = (await admin.SaveOutletAsync(new OutletUpsertDto { Code = "BAZAAR", Name = "Bazaar Road", ClientTenantId = green.Id, IsActive = true })).Data!;
        var market = (await admin.SaveOutletAsync(new OutletUpsertDto { Code = "MARKET", Name = "Market Yard", ClientTenantId = green.Id, IsActive = true })).Data!;
        // Each outlet gets one distinct product, so the list shows which outlet is active.
        await ImportAsync(main.Id, Row("Masala Chai", "Beverages", 25));
        await ImportAsync(bazaar.Id, Row("Basmati Rice", "Grains", 650));
        await ImportAsync(market.Id, Row("Toor Dal", "Pulses", 160));
        var cut = RenderProductsPage();
        // The filter header reads "client / outlet", and it starts on the seeded client's outlet.
        Assert.Equal(("Demo Foods / Main Outlet", "Masala Chai"), (cut.Find(".product-filter-head strong").TextContent, Names(cut)));

        Pick(cut, "Client", "Green Grocers", type: "Green");
        // Picking the client also moves the page to one of its outlets, here Bazaar Road.
        cut.WaitForAssertion(() => Assert.Equal(("Green Grocers / Bazaar Road", "Basmati Rice"), (cut.Find(".product-filter-head strong").TextContent, Names(cut))));
        Pick(cut, "Outlet", "Market Yard", type: "Market");
        cut.WaitForAssertion(() => Assert.Equal(("Green Grocers / Market Yard", "Toor Dal"), (cut.Find(".product-filter-head strong").TextContent, Names(cut))));
    }

    [Fact]
    public async Task A_product_is_added_and_edited_through_the_product_dialog()
    {
        await SeedCatalogAsync();
        var cut = RenderProductsPage();
        Click(cut, "Add product");
        Type(Dialogs, "Product name", "Masala Chai");
        Pick(Dialogs, "Menu category", "Beverages");
        Type(Dialogs, "Selling price", "25");
        Pick(Dialogs, "Tax rule", "GST 18");
        Pick(Dialogs, "Unit", "Plate");
        Type(Dialogs, "Commission %", "2.5");
        Click(Dialogs, "Add variant");
        // Variant is an autocomplete, so "Lar" is typed to bring up Large.
        Pick(Dialogs, "Variant", "Large", type: "Lar");
        // "Selling" is the variant's price field, a different label from the product's "Selling
        // price".
        Type(Dialogs, "Selling", "35");
        Click(Dialogs, "Save");
        cut.WaitForAssertion(() => Assert.Equal("Masala Chai", Names(cut)));
        var added = Assert.Single(await ProductsAsync());
        // The 18% comes from the GST 18 rule picked above, not from the default rule.
        Assert.Equal(("Beverages", 25m, 18m, "Plate", 2.5m), (added.CategoryName, added.SellingPrice, added.TaxRate, added.Uom, added.SalesCommissionPercent));
        Assert.Equal(("Large", 35m), (added.Variants.Single().Name, added.Variants.Single().SellingPrice));

        Settle();
        // The first action button of the row opens the edit dialog, and the second (used below)
        // deletes the product.
        cut.FindAll(".product-row .product-actions button")[0].Click();
        Type(Dialogs, "Selling price", "30");
        Type(Dialogs, "Selling", "40");
        Click(Dialogs, "Save");
        // The row shows the variant's new price of ₹40.00.
        cut.WaitForAssertion(() => Assert.Contains("₹40.00", cut.Find(".product-row").TextContent));
        var edited = Assert.Single(await ProductsAsync());
        Assert.Equal(("Beverages", 30m, 18m, "Plate", 2.5m), (edited.CategoryName, edited.SellingPrice, edited.TaxRate, edited.Uom, edited.SalesCommissionPercent));
        // The variant keeps its Id, so editing updates the existing variant instead of replacing
        // it.
        Assert.Equal((added.Variants.Single().Id, "Large", 40m), (edited.Variants.Single().Id, edited.Variants.Single().Name, edited.Variants.Single().SellingPrice));
    }

    [Fact]
    public async Task A_product_is_deleted_after_the_confirm_dialog()
    {
        // SeedCatalogAsync returns the outlet id, which ImportAsync needs.
        await ImportAsync(await SeedCatalogAsync(), Row("Masala Chai", "Beverages", 25));
        var cut = RenderProductsPage();

        cut.FindAll(".product-row .product-actions button")[1].Click();
        // Deleting waits for this confirm dialog, and nothing is removed until it is answered.
        Dialogs.WaitForAssertion(() => Assert.Contains("Delete Masala Chai? This removes the item from catalog", Dialogs.Find(".mud-dialog").TextContent));
        Click(Dialogs, "Delete Product");

        // After the delete, the list is empty and the snackbar confirms the removal.
        cut.WaitForAssertion(() => Assert.Equal(("", "Product deleted."), (Names(cut), SnackbarText)));
        Assert.Empty(await ProductsAsync());
    }

    [Fact]
    public async Task A_refused_save_or_delete_shows_the_API_message_and_the_page_goes_on()
    {
        await ImportAsync(await SeedCatalogAsync(), Row("Masala Chai", "Beverages", 25));
        var cut = RenderProductsPage();
        Click(cut, "Add product");
        Type(Dialogs, "Product name", "Gold Thali");
        Pick(Dialogs, "Menu category", "Starters");
        // 1000000 is above the API's maximum of 999999, so the save is refused and the API's
        // message is shown as given.
        Type(Dialogs, "Selling price", "1000000");
        Click(Dialogs, "Save");
        cut.WaitForAssertion(() => Assert.Equal("The field SellingPrice must be between 0.01 and 999999.", SnackbarText));

        // Only the imported product exists, which shows that the refused save created nothing.
        var chai = Assert.Single(await ProductsAsync());
        // The product is deleted behind the page's back, so the page's own delete then targets a
        // missing id.
        await Service<ProductsApiClient>().DeleteAsync(chai.Id);
        Settle();
        cut.FindAll(".product-row .product-actions button")[1].Click();
        Click(Dialogs, "Delete Product");
        cut.WaitForAssertion(() => Assert.Contains($"Product {chai.Id} was not found.", SnackbarText));

        Click(cut, "Reload");
        // Reload fetches the list again and finds it empty, so the page still works after both
        // refusals.
        cut.WaitForAssertion(() => Assert.Equal("No products to show", cut.Find(".product-list-toolbar span").TextContent));
    }

    /// <summary>
    /// Looks up the outlet's client tenant, because the import request needs both ids.
    /// </summary>
    private async Task ImportAsync(int outletId, params ProductBulkImportRowDto[] rows)
    {
        var result = await Service<ProductsApiClient>().BulkImportAsync(new ProductBulkImportRequestDto
        {
            ClientTenantId = (await Service<OwnerAdminApiClient>().GetOutletsAsync()).Data!.Single(o => o.Id == outletId).ClientTenantId,
            OutletId = outletId,
            Rows = [.. rows]
        });
        // Every row must be created, so a bad seed row fails at the call rather than later in the
        // test.
        Assert.Equal(rows.Length, result.Data!.CreatedCount);
    }

    /// <summary>
    /// Every row gets a 5% CGST + SGST rate, stock tracking and an active status, and each variant
    /// gets the product's price.
    /// </summary>
    private static ProductBulkImportRowDto Row(string name, string category, decimal price, string[]? variants = null, bool quick = false) => new()
    {
        Name = name, CategoryPath = category, SellingPrice = price, TaxRate = 5, GstType = "CGST + SGST", TrackStock = true, IsQuickItem = quick, IsActive = true,
        VariantRows = [.. (variants ?? []).Select(variant => new ProductBulkImportVariantRowDto { Name = variant, SellingPrice = price })]
    };
}
