using AngleSharp.Dom;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Inventory;

public class InventoryPageTests : PosPageTest
{
    /// <summary>
    /// Stays 0 until the first product is added, so each test creates one Grocery category and
    /// reuses it.
    /// </summary>
    private int _categoryId;
    /// <summary>
    /// Null until RenderPage runs.
    /// </summary>
    private IRenderedComponent<MudPopoverProvider> _popovers = null!;

    /// <summary>
    /// Each product costs 80, sells at 100 and tracks stock. Each variant name becomes a
    /// stock-tracked variant. Variants follow the optional hsnCode, so callers pass "" to reach
    /// them.
    /// </summary>
    private async Task<ProductDto> AddProductAsync(string name, int stock, int reorderLevel, string hsnCode = "", params string[] variants)
    {
        if (_categoryId == 0)
            _categoryId = (await Service<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = "Grocery", IsActive = true })).Id;
        var saved = await Service<ProductsApiClient>().SaveAndReturnAsync(new ProductUpsertDto
        {
            Name = name, CategoryId = _categoryId, PurchasePrice = 80, SellingPrice = 100, TrackStock = true,
            StockQuantity = stock, ReorderLevel = reorderLevel, HsnCode = hsnCode, IsActive = true,
            Variants = [.. variants.Select(variant => new ProductVariantUpsertDto { Name = variant, TrackStock = true })]
        });
        // The ! assumes the save succeeded.
        return saved.Data!;
    }

    /// <summary>
    /// Reads a fresh overview from the API. Single throws unless exactly one item has the product
    /// id.
    /// </summary>
    private async Task<InventoryProductDto> ItemAsync(int productId)
        => (await Service<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(item => item.ProductId == productId);

    private IRenderedComponent<InventoryPage> RenderPage()
    {
        // Rendered before the page so that select lists have a provider to open in.
        _popovers = Render<MudPopoverProvider>();
        var cut = Render<InventoryPage>();
        // The page is ready once no linear progress bar remains.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-progress-linear")));
        return cut;
    }

    // Each act finds its element on the renderer's dispatcher, so no render in flight leaves it with a stale handler.
    private static async Task OpenTabAsync(IRenderedComponent<InventoryPage> cut, string text, string content)
    {
        // The tab is matched by its trimmed text, then the wait holds until the panel with the
        // given class renders.
        await cut.InvokeAsync(() => cut.FindAll(".mud-tab").Single(tab => tab.TextContent.Trim() == text).Click());
        cut.WaitForElement($".{content}");
    }

    private static Task PressAsync(IRenderedComponent<InventoryPage> cut, string scope, string text)
        => cut.InvokeAsync(() => cut.FindAll($"{scope} button").First(button => button.TextContent.Trim() == text).Click());

    /// <summary>
    /// Single throws if the row has no button with that text, or more than one.
    /// </summary>
    private static Task PressInRowAsync(IRenderedComponent<InventoryPage> cut, string table, string item, string text)
        => cut.InvokeAsync(() => Row(cut, table, item).QuerySelectorAll("button").Single(button => button.TextContent.Trim() == text).Click());

    /// <summary>
    /// The element is looked up inside the dispatcher call, so a rerender between steps cannot
    /// leave a stale element. Change raises the change event.
    /// </summary>
    private static Task TypeAsync(IRenderedComponent<InventoryPage> cut, Func<IElement> input, string value)
        => cut.InvokeAsync(() => input().Change(value));

    private static List<string> Rows(IRenderedComponent<InventoryPage> cut, string table)
        => cut.FindAll($".{table} tbody tr").Select(row => row.TextContent).ToList();

    /// <summary>
    /// Matches on Contains, so the item text must occur in just one row. "Sugar" works here only
    /// while no other row contains it.
    /// </summary>
    private static IElement Row(IRenderedComponent<InventoryPage> cut, string table, string item)
        => cut.FindAll($".{table} tbody tr").Single(row => row.TextContent.Contains(item));

    private async Task PickAsync(IRenderedComponent<InventoryPage> cut, Func<IElement> scope, string option)
    {
        // A MudSelect opens on mouse-down of its input control, not on click.
        await cut.InvokeAsync(() => scope().QuerySelector(".mud-select .mud-input-control")!.MouseDown());
        _popovers.WaitForElement(".mud-popover-open .mud-list-item");
        // The option is clicked on the popover provider's dispatcher, because the list renders
        // there.
        await _popovers.InvokeAsync(() => _popovers.FindAll(".mud-popover-open .mud-list-item").First(item => item.TextContent.Contains(option)).Click());
    }

    [Fact]
    public async Task Stock_lists_the_tracked_items_and_the_search_narrows_them()
    {
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        await AddProductAsync("Sunflower Oil", 3, 10);
        var cut = RenderPage();

        await OpenTabAsync(cut, "Stock", "inventory-stock");
        cut.WaitForAssertion(() => Assert.Equal(2, Rows(cut, "inventory-stock").Count));
        // The lowercase "rice" is expected to match "Basmati Rice".
        await TypeAsync(cut, () => cut.Find(".inventory-search input"), "rice");

        cut.WaitForAssertion(() => Assert.Contains("Basmati Rice", Assert.Single(Rows(cut, "inventory-stock"))));
    }

    [Theory]
    [InlineData("Low Inventory", "Sunflower Oil")]
    [InlineData("Out of Stock", "Toor Dal")]
    [InlineData("Unmapped HSN", "Basmati Rice")]
    public async Task A_stock_filter_shows_only_its_items(string filter, string expected)
    {
        // Worked cases: Sunflower Oil has 3 against a reorder level of 10 and is low. Toor Dal has
        // 0 and is out of stock. Toor Dal is also under its level of 5, yet Low Inventory expects
        // only the oil, so out-of-stock items are left out of it. Basmati Rice alone has no HSN
        // code.
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        await AddProductAsync("Sunflower Oil", 3, 10, "1512");
        await AddProductAsync("Toor Dal", 0, 5, "0713");
        var cut = RenderPage();

        await OpenTabAsync(cut, "Stock", "inventory-stock");
        await PressAsync(cut, ".inventory-filters", filter);

        cut.WaitForAssertion(() => Assert.Contains(expected, Assert.Single(Rows(cut, "inventory-stock"))));
    }

    [Fact]
    public async Task Switching_availability_moves_the_item_under_inactive()
    {
        await SignInAsync();
        var rice = await AddProductAsync("Basmati Rice", 40, 10);
        var cut = RenderPage();

        await OpenTabAsync(cut, "Stock", "inventory-stock");
        // The row's button flips its label, and the row then reads Unavailable.
        await PressInRowAsync(cut, "inventory-stock", "Basmati Rice", "Make unavailable");
        cut.WaitForAssertion(() => Assert.Contains("Unavailable", Row(cut, "inventory-stock", "Basmati Rice").TextContent));
        await PressAsync(cut, ".inventory-filters", "Inactive");

        cut.WaitForAssertion(() => Assert.Contains("Basmati Rice", Assert.Single(Rows(cut, "inventory-stock"))));
        // The API must agree with the page that the item is now inactive.
        Assert.False((await ItemAsync(rice.Id)).IsActive);
    }

    [Fact]
    public async Task Making_a_variant_available_switches_its_product_on_too()
    {
        await SignInAsync();
        var sugar = await AddProductAsync("Sugar", 0, 4, "", "1 kg");
        // The product is switched off through the API before the page renders, so its variant
        // starts unavailable.
        await Service<InventoryApiClient>().SetAvailabilityAsync(new InventoryAvailabilityDto { ProductId = sugar.Id, IsActive = false });
        var cut = RenderPage();

        await OpenTabAsync(cut, "Stock", "inventory-stock");
        await PressInRowAsync(cut, "inventory-stock", "Sugar - 1 kg", "Make available");

        // Making the variant available flips its row button back to Make unavailable.
        cut.WaitForAssertion(() => Assert.Contains("Make unavailable", Row(cut, "inventory-stock", "Sugar - 1 kg").TextContent));
    }

    [Fact]
    public async Task An_adjustment_moves_the_stock_and_the_ledger()
    {
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        var sugar = await AddProductAsync("Sugar", 10, 4);
        var cut = RenderPage();

        await OpenTabAsync(cut, "Stock", "inventory-stock");
        await PressInRowAsync(cut, "inventory-stock", "Sugar", "Adjust");
        cut.WaitForAssertion(() => Assert.Contains("Ledger: Sugar", cut.Markup));
        // Stock goes from 10 to the typed 3, and 3 is asserted below. So the quantity sets the
        // stock rather than adding to it, which would have given 13.
        await TypeAsync(cut, () => cut.Find(".adjust-quantity input"), "3");
        await TypeAsync(cut, () => cut.Find(".adjust-reason input"), "Shelf count");
        await PressAsync(cut, ".inventory-adjustment", "Save adjustment");

        // The newest ledger row carries the reason. The other row is the movement from the
        // product's creation.
        cut.WaitForAssertion(() => Assert.Contains("Shelf count", Rows(cut, "inventory-ledger")[0]));
        Assert.Equal(2, Rows(cut, "inventory-ledger").Count);
        Assert.Equal(3, (await ItemAsync(sugar.Id)).Quantity);
    }

    [Fact]
    public async Task The_api_refusal_of_an_adjustment_shows_its_message()
    {
        await SignInAsync();
        var rice = await AddProductAsync("Basmati Rice", 40, 10);
        // RenderPage renders only the popover provider, so the snackbar provider is rendered here
        // to show the refusal.
        var snackbars = Render<MudSnackbarProvider>();
        var cut = RenderPage();

        // No reason is typed, so the API refuses the adjustment and the stock stays at 40.
        await TypeAsync(cut, () => cut.Find(".adjust-quantity input"), "5");
        await PressAsync(cut, ".inventory-adjustment", "Save adjustment");

        snackbars.WaitForAssertion(() => Assert.Contains("The Reason field is required.", snackbars.Markup));
        Assert.Equal(40, (await ItemAsync(rice.Id)).Quantity);
    }

    [Fact]
    public async Task The_ledger_shows_the_movements_of_the_chosen_range()
    {
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        var cut = RenderPage();

        // A range starting tomorrow holds no movements. Today to today holds only the opening
        // stock from the product's creation.
        await TypeAsync(cut, () => cut.Find(".ledger-from input"), DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
        await PressAsync(cut, ".inventory-ledger-filter", "Show ledger");
        cut.WaitForAssertion(() => Assert.Contains("No stock movements", cut.Find(".inventory-ledger").TextContent));
        await TypeAsync(cut, () => cut.Find(".ledger-from input"), DateTime.Today.ToString("yyyy-MM-dd"));
        await TypeAsync(cut, () => cut.Find(".ledger-to input"), DateTime.Today.ToString("yyyy-MM-dd"));
        await PressAsync(cut, ".inventory-ledger-filter", "Show ledger");

        cut.WaitForAssertion(() => Assert.Contains("Opening stock", Assert.Single(Rows(cut, "inventory-ledger"))));
    }

    [Fact]
    public async Task An_item_is_mapped_to_a_tax_rule()
    {
        await SignInAsync();
        await Service<OwnerAdminApiClient>().SaveTaxRuleAsync(new TaxRuleUpsertDto { Name = "GST 5%", GstPercent = 5 });
        await AddProductAsync("Basmati Rice", 40, 10, "1006");
        var oil = await AddProductAsync("Sunflower Oil", 3, 10);
        var cut = RenderPage();

        await OpenTabAsync(cut, "HSN", "inventory-hsn");
        // Rice already has HSN 1006, so the Unmapped HSN filter leaves the oil row.
        await PressAsync(cut, ".inventory-filters", "Unmapped HSN");
        await TypeAsync(cut, () => Row(cut, "inventory-hsn", "Sunflower Oil").QuerySelector(".hsn-code input")!, "1512");
        await PickAsync(cut, () => Row(cut, "inventory-hsn", "Sunflower Oil"), "GST 5%");
        await PressInRowAsync(cut, "inventory-hsn", "Sunflower Oil", "Save");

        // Once the oil is saved, nothing is unmapped, so the filtered table shows its empty
        // message.
        cut.WaitForAssertion(() => Assert.Contains("No items match", cut.Find(".inventory-hsn").TextContent));
        var mapped = await ItemAsync(oil.Id);
        Assert.Equal(("1512", 5m), (mapped.HsnCode, mapped.TaxRate));
    }

    [Fact]
    public async Task Saving_only_an_hsn_code_keeps_the_cess()
    {
        await SignInAsync();
        var oil = await AddProductAsync("Sunflower Oil", 3, 10);
        // Seeds a 5% rate and a 2% cess with no HSN code, so that saving only the code can be
        // checked against them.
        await Service<InventoryApiClient>().MapTaxAsync(new InventoryTaxMappingDto { ProductId = oil.Id, TaxRate = 5, CessRate = 2 });
        var cut = RenderPage();

        await OpenTabAsync(cut, "HSN", "inventory-hsn");
        await TypeAsync(cut, () => Row(cut, "inventory-hsn", "Sunflower Oil").QuerySelector(".hsn-code input")!, "1512");
        await PressInRowAsync(cut, "inventory-hsn", "Sunflower Oil", "Save");
        await OpenTabAsync(cut, "Audit", "inventory-audit");

        // The newest audit row must show the new state with the 5% rate and 2% cess kept.
        cut.WaitForAssertion(() => Assert.Contains("-> HSN 1512, CGST + SGST 5% + cess 2%", Rows(cut, "inventory-audit")[0]));
    }

    [Fact]
    public async Task The_bulk_tax_rule_maps_every_shown_item()
    {
        await SignInAsync();
        await Service<OwnerAdminApiClient>().SaveTaxRuleAsync(new TaxRuleUpsertDto { Name = "GST 18%", GstPercent = 18 });
        var rice = await AddProductAsync("Basmati Rice", 40, 10, "1006");
        var oil = await AddProductAsync("Sunflower Oil", 3, 10);
        var sugar = await AddProductAsync("Sugar", 10, 4);
        var cut = RenderPage();

        await OpenTabAsync(cut, "HSN", "inventory-hsn");
        await PressAsync(cut, ".inventory-filters", "Unmapped HSN");
        await PickAsync(cut, () => cut.Find(".inventory-bulk-tax"), "GST 18%");
        // Only oil and sugar lack an HSN code, so the button counts 2 shown items. Rice's rate
        // stays 0.
        await PressAsync(cut, ".inventory-bulk-tax", "Apply to 2 shown items");

        cut.WaitForAssertion(() => Assert.All(Rows(cut, "inventory-hsn"), row => Assert.Contains("SGST 18%", row)));
        Assert.Equal([0m, 18m, 18m], [(await ItemAsync(rice.Id)).TaxRate, (await ItemAsync(oil.Id)).TaxRate, (await ItemAsync(sugar.Id)).TaxRate]);
    }

    [Fact]
    public async Task Staff_without_the_tax_setup_do_not_see_the_hsn_tab()
    {
        await SignInAsync();
        var admin = Service<OwnerAdminApiClient>();
        // A role holding only pos.open, given to a staff user who then signs in with the phone
        // number.
        var role = (await admin.SaveRoleAsync(new RoleUpsertDto { Code = "STOCKIST", Name = "Stockist", PermissionCodes = ["pos.open"] })).Data!;
        var outletId = (await admin.GetOutletsAsync()).Data!.First().Id;
        await admin.SaveStaffUserAsync(new StaffUserUpsertDto { FullName = "Ravi", RoleId = role.Id, PhoneNumber = "9000011234", OutletIds = [outletId] });
        await Service<IClientAuthService>().LogoutAsync();
        await SignInAsync("9000011234", "1234");

        var cut = RenderPage();

        // The HSN tab stays in the markup but carries the hidden class, while Stock does not.
        Assert.Contains("mud-tab-panel-hidden", cut.FindAll(".mud-tab").Single(tab => tab.TextContent.Trim() == "HSN").ClassName);
        Assert.DoesNotContain("mud-tab-panel-hidden", cut.FindAll(".mud-tab").Single(tab => tab.TextContent.Trim() == "Stock").ClassName);
    }

    [Fact]
    public async Task Audit_lists_the_recent_inventory_changes()
    {
        await SignInAsync();
        var rice = await AddProductAsync("Basmati Rice", 40, 10);
        // The availability change made through the API is what the audit tab lists.
        await Service<InventoryApiClient>().SetAvailabilityAsync(new InventoryAvailabilityDto { ProductId = rice.Id, IsActive = false });
        var cut = RenderPage();

        await OpenTabAsync(cut, "Audit", "inventory-audit");

        Assert.Contains("Made unavailable", Assert.Single(Rows(cut, "inventory-audit")));
    }

    [Fact]
    public async Task Ageing_rows_are_filtered_by_bucket()
    {
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        var cut = RenderPage();

        await OpenTabAsync(cut, "Ageing", "inventory-ageing");
        // Newly added stock sits in the Fresh bucket. Dormant then shows only its placeholder row.
        cut.WaitForAssertion(() => Assert.Contains("Fresh", Assert.Single(Rows(cut, "inventory-ageing"))));
        await PressAsync(cut, ".inventory-buckets", "Dormant");

        cut.WaitForAssertion(() => Assert.Contains("No stocked items in this bucket.", Assert.Single(Rows(cut, "inventory-ageing"))));
    }

    [Fact]
    public async Task Reports_show_the_valuation_and_filter_reorder_suggestions()
    {
        await SignInAsync();
        await AddProductAsync("Basmati Rice", 40, 10);
        await AddProductAsync("Toor Dal", 0, 5);
        var oil = await AddProductAsync("Sunflower Oil", 1, 10);
        var grns = Service<GrnApiClient>();
        var supplier = (await grns.SaveSupplierAsync(new SupplierUpsertDto { Name = "Metro Wholesale" })).Data!;
        var outletId = (await Service<OwnerAdminApiClient>().GetOutletsAsync()).Data!.First().Id;
        await grns.CompleteAsync(new GrnUpsertDto
        {
            OutletId = outletId, SupplierId = supplier.Id, SupplierInvoiceNumber = "MW-1",
            Lines = [new GrnLineUpsertDto { ProductId = oil.Id, Quantity = 2, UnitCost = 80 }]
        });
        var cut = RenderPage();

        await OpenTabAsync(cut, "Reports", "inventory-reorder");
        // Worked valuation: 40 units at the purchase cost of 80 give 3,200.00. At the selling
        // price of 100 it would be 4,000.
        cut.WaitForAssertion(() => Assert.Contains("3,200.00", Row(cut, "inventory-valuation", "Basmati Rice").TextContent));
        await PressAsync(cut, ".inventory-priorities", "Urgent");
        // Urgent is expected to list only Toor Dal, the item at 0 stock.
        cut.WaitForAssertion(() => Assert.Contains("Toor Dal", Assert.Single(Rows(cut, "inventory-reorder"))));
        await PressAsync(cut, ".inventory-priorities", "All");
        await PickAsync(cut, () => cut.Find(".inventory-priorities"), "Metro Wholesale");

        // The oil, at 1 + 2 received = 3 against a reorder level of 10, is the only suggestion
        // left once Metro Wholesale, its GRN supplier, is picked.
        cut.WaitForAssertion(() => Assert.Contains("Sunflower Oil", Assert.Single(Rows(cut, "inventory-reorder"))));
    }
}
