/*
 * Exercises the products page's bulk-add dialog end to end. Each test seeds the catalogue, opens
 * the dialog with blank rows through OpenBulkAdd and fills those rows by position through Row and
 * Fill. It then saves and checks both the snackbar text and what the products API returns. Row
 * calls Settle before each lookup, so a row is always read from the latest render. Combine drives
 * the variant builder's two list fields and returns the builder's hint text, which is empty when
 * the input was accepted.
 */
using AngleSharp.Dom;
using Bunit;

namespace POS.Tests.Products;

public class ProductBulkImportTests : CatalogPageTest
{
    [Fact]
    public async Task Bulk_add_saves_each_row_with_its_details_and_variants_and_answers_what_was_created_and_what_failed()
    {
        await SeedCatalogAsync();
        // With three rows, Row(0) is numbered 3 and Row(2) is numbered 1, so the over-long name
        // filled at index 2 is reported later as "Row 1".
        var cut = OpenBulkAdd(rows: 3);
        Fill(0, "Paneer Tikka", "Starters", "220");
        Type(Row(0), "HSN", "2106");
        Type(Row(0), "Brand", "House");
        Type(Row(0), "Sales commission %", "3.5");
        Fill(1, "Cold Coffee", "Beverages", "90");
        Type(Row(1), "Sales commission %", "1.25");
        // Index 1 takes the second "Add variants" button, and the test later finds the variants on
        // Cold Coffee, the product filled at Row(1).
        Click(Dialogs, "Add variants", index: 1);
        Click(Dialogs, "Generate combinations");
        Type(Dialogs, "Portions / sizes", "Regular, Large");
        Type(Dialogs, "Preparation / options", "Hot, Iced");
        Click(Dialogs, "Create combinations");
        // 150 characters is over the 140 the API allows, so this row is refused while the other
        // two are still created.
        Fill(2, new string('x', 150), "Starters", "80");
        Click(Dialogs, "Save Bulk Products");

        // Created and refused rows are counted apart: a row the server refuses does not stop the
        // other rows from saving.
        cut.WaitForAssertion(() => Assert.Contains("2 product(s) created. 1 row(s) need correction. Row 1: The field Name must be a string with a maximum length of 140.", SnackbarText));
        var products = (await ProductsAsync()).OrderBy(p => p.Name).ToList();
        Assert.Equal(["Cold Coffee", "Paneer Tikka"], products.Select(p => p.Name));
        // Sorted by name, index 1 is Paneer Tikka. No tax rule was picked, so its 5% comes from
        // GST 5, the default rule that SeedCatalogAsync adds.
        Assert.Equal(("Starters", 220m, 5m, "2106", "House", 3.5m), (products[1].CategoryName, products[1].SellingPrice, products[1].TaxRate, products[1].HsnCode, products[1].BrandName, products[1].SalesCommissionPercent));
        Assert.Equal(1.25m, products[0].SalesCommissionPercent);
        // 2 sizes × 2 options give 4 variants. Each is named "size / option" and listed size by
        // size, and each takes the row's price of 90.
        Assert.Equal(["Regular / Hot 90", "Regular / Iced 90", "Large / Hot 90", "Large / Iced 90"], products[0].Variants.Select(v => $"{v.Name} {v.SellingPrice:0}"));
    }

    [Fact]
    public async Task A_row_without_a_name_or_a_tax_rule_is_refused_and_marked()
    {
        await SeedCatalogAsync();
        var cut = OpenBulkAdd(rows: 2);
        // A null name skips the name field, so Row(0), numbered 2 of the two rows, is left without
        // a name.
        Fill(0, null, "Starters", "30");
        Fill(1, "Lemon Soda", "Beverages", "40");
        // Clears the tax rule field that the row otherwise fills with the default rule, leaving
        // row number 1 without a rule.
        Row(1).QuerySelectorAll(".bulk-sheet-grid .mud-input-control").First(c => c.QuerySelector("input[placeholder='Tax rule']") is not null)
            .QuerySelector(".mud-input-clear-button")!.Click();
        Click(Dialogs, "Save Bulk Products");

        // Each marked row reads as its row number followed by its error, newest row first.
        Dialogs.WaitForAssertion(() => Assert.Equal(["2: Product name required", "1: Choose tax rule"], Dialogs.FindAll(".bulk-sheet-row.has-error")
            .Select(row => $"{row.QuerySelector(".bulk-row-no")!.TextContent}: {row.QuerySelector(".bulk-row-errors")!.TextContent}")));
        // The snackbar counts both failing rows but quotes only the top row's message.
        Assert.Contains("Fix 2 required before saving. Row 2: Product name required.", SnackbarText);
        // Unlike the first test, nothing is saved here, because these checks refuse the whole
        // sheet before any row is sent.
        Assert.Empty(await ProductsAsync());
    }

    [Fact]
    public async Task The_variant_builder_splits_on_commas_or_semicolons_refuses_periods_and_duplicates_and_makes_2_to_100_combinations()
    {
        await SeedCatalogAsync();
        OpenBulkAdd(rows: 1);
        // The third grid input is the price. The first test shows that combinations take the row's
        // price.
        Type(Row(0).QuerySelectorAll(".bulk-sheet-grid input")[2], "90");
        Click(Dialogs, "Add variants");
        Click(Dialogs, "Generate combinations");

        // "1.5" contains a period, which is refused. At 162, "1.5kg; 2kg" passes because the
        // semicolon does the splitting.
        Assert.StartsWith("A period (.) is not a list separator.", await Combine("1.5, 2", "Hot"));
        // The duplicate check ignores case: "Small" and "small" count as the same value.
        Assert.Equal("Remove duplicate values before creating combinations.", await Combine("Small, small", "Hot"));
        Assert.Equal("For one option, use Add one variant. Generate at least two combinations.", await Combine("Regular", "Hot"));
        // 11 values × 10 options make 110 combinations, above the cap of 100. The second list is
        // split on semicolons.
        Assert.Equal("This would create 110 rows. Reduce it to 100 combinations or fewer.",
            await Combine(string.Join(",", Enumerable.Range(1, 11)), string.Join(";", Enumerable.Range(1, 10).Select(i => $"Option {i}"))));
        // An empty result means no hint was shown and the combinations were created.
        Assert.Equal("", await Combine("1.5kg; 2kg", "Hot"));
        Assert.Equal(["1.5kg / Hot", "2kg / Hot"], Dialogs.FindAll(".bulk-variant-card").Select(card => card.QuerySelector("input")!.GetAttribute("value")));
    }

    /// <summary>
    /// Returns the page rather than the dialog, because the snackbar and product lookups only need
    /// the page to stay rendered.
    /// </summary>
    private IRenderedComponent<POS.Shared.Components.Pages.ProductsPage> OpenBulkAdd(int rows)
    {
        var cut = RenderProductsPage();
        Click(cut, "Bulk Add");
        for (var i = 0; i < rows; i++)
        {
            Click(Dialogs, "Add Row");
        }

        return cut;
    }

    /// <summary>The rows from the top: the newest row (the highest row number) first.</summary>
    private IElement Row(int index)
    {
        // Settle first, so that the element list is not read from a render that is still in
        // progress.
        Settle();
        return Dialogs.FindAll(".bulk-sheet-row")[index];
    }

    private void Fill(int row, string? name, string category, string price)
    {
        // With a null name the name field is left untouched, which is how a nameless row is made.
        if (name is not null)
        {
            var input = Row(row).QuerySelector("input[placeholder='Product name']")!;
            // Input followed by Blur sends the text and then leaves the field, as a user tabbing
            // away would.
            input.Input(name);
            input.Blur();
        }

        // The second grid control is the category autocomplete. Its first three letters are typed
        // to open the list, for example "Sta" for Starters.
        PickIn(Row(row).QuerySelectorAll(".bulk-sheet-grid .mud-input-control")[1], category, type: category[..3]);
        Type(Row(row).QuerySelectorAll(".bulk-sheet-grid input")[2], price);
    }

    /// <summary>
    /// Sets an input's value through its change event, for grid inputs found by position rather
    /// than by label.
    /// </summary>
    private static void Type(IElement input, string value) => input.Change(value);

    private async Task<string> Combine(string first, string second)
    {
        Type(Dialogs, "Portions / sizes", first);
        Type(Dialogs, "Preparation / options", second);
        // Awaited here directly, not through the Click helper, so the handler has finished before
        // the hint is read.
        await Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Create combinations").ClickAsync(new());
        // There is at most one hint, and no hint gives the empty string.
        return Dialogs.FindAll(".bulk-entry-hint .mud-alert-message").SingleOrDefault()?.TextContent.Trim() ?? string.Empty;
    }
}
