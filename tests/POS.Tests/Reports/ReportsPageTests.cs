/*
 * Tests the reports index page: the cards it shows, the category tabs, search and paging, and how
 * the signed-in role's permissions decide which cards appear. The owner has access to every card,
 * and staff users made by SignInStaffAsync see only the cards their permissions allow.
 */
using Bunit;
using POS.Shared.Components.Pages;

namespace POS.Tests.Reports;

public class ReportsPageTests : ReportsPageTest
{
    [Fact]
    public async Task Cards_filter_by_category_and_search_page_through_and_link_their_report()
    {
        await SignInAsync();
        var cut = Render<ReportsPage>();
        // Six cards are shown per page by default.
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".reports-grid a").Count));

        await ClickAsync(cut, ".reports-category-tabs button", "Tax");
        var tax = Assert.Single(cut.FindAll(".reports-grid a"));
        // The Tax tab leaves one card, linking to the tax report.
        Assert.Equal("/reports/tax", tax.GetAttribute("href"));

        await ClickAsync(cut, ".reports-category-tabs button", "All");
        cut.Find(".reports-filters input").Input("ledger");
        // Operating Expenses matches "ledger" too, so the search looks beyond the card title.
        Assert.Equal("Operating Expenses | Stock Ledger | Credit Ledger", TextOf(cut, ".reports-grid strong"));

        cut.Find(".reports-filters input").Input(string.Empty);
        // A page size of 3 puts the 13 cards on 5 pages, and page 2 shows cards 4 to 6.
        cut.Find(".reports-pager-center select").Change("3");
        await ClickAsync(cut, ".reports-pager button", "Next");
        Assert.Equal("Page 2 of 5", cut.Find(".reports-list-head small").TextContent);
        Assert.Equal("GST Filing Reports | Inventory Valuation | Reorder Plan", TextOf(cut, ".reports-grid strong"));
        Assert.Equal("4 - 6 of 13", cut.Find(".reports-pager-center span").TextContent);
    }

    [Fact]
    public async Task Only_the_cards_the_role_allows_appear()
    {
        await SignInStaffAsync("Sales manager", "pos.open", "reports.sales.view");
        var cut = Render<ReportsPage>();
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".reports-grid a").Count));
        // With only the sales report permission, exactly these six cards appear, in this order.
        Assert.Equal("/reports/sales | /reports/profit-loss | /reports/sales-history | /reports/credit-ledger | /reports/refund-settlements | /reports/coupon-redemptions",
            string.Join(" | ", cut.FindAll(".reports-grid a").Select(a => a.GetAttribute("href"))));
    }

    [Fact]
    public async Task A_role_without_report_permissions_sees_no_report()
    {
        await SignInStaffAsync("Cashier", "pos.open");
        var cut = Render<ReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("No reports found", cut.Find(".reports-list-shell").TextContent));
        Assert.Empty(cut.FindAll(".reports-grid a"));
        // With only pos.open, there are no cards and no featured card either.
        Assert.Empty(cut.FindAll(".reports-featured-card"));
    }
}
