/*
 * Tests the sales report against the bills from SellAsync: the period and outlet filters, the
 * summary figures, each tab, the PDF and Excel exports, and the message for a role without access.
 * RenderLoaded waits until both sales bills are counted and no loader is left, so assertions never
 * read a half-loaded report. All dates come from UtcNow, the same clock the bills were made on.
 */
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Components.Shared;

namespace POS.Tests.Reports;

public class SalesReportsPageTests : ReportsPageTest
{
    [Fact]
    public async Task The_report_of_a_period_and_outlet_shows_what_the_stored_invoices_say()
    {
        await SellAsync();
        // The outlet select's list opens in this popover provider.
        var popovers = Render<MudPopoverProvider>();
        var cut = RenderLoaded();

        await ClickAsync(cut, ".sales-periods button", "Month");
        cut.Find(".sales-filters .mud-select .mud-input-control").MouseDown();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains("Main Outlet (MAIN)")).Click());
        await ClickAsync(cut, ".sales-filters button", "Run Report");
        // The first day of the current UTC month: on day 15, AddDays(-14).
        var monthStart = DateTime.UtcNow.Date.AddDays(1 - DateTime.UtcNow.Day);
        Assert.Equal($"{monthStart:dd MMM yyyy} - {monthStart.AddMonths(1).AddDays(-1):dd MMM yyyy}", cut.Find(".sales-report-hero-total small").TextContent);

        // Gross is 700 + 300 = 1000 and the tax is 74 + 28 = 102. The total of 1052 is 774 + 278
        // and was collected in full, so the average bill is 1052 / 2 = 526.
        Assert.Equal("Total sales ₹1,052.00 Month report | ₹526.00 avg bill | Gross sale ₹1,000.00 before bill discount | Discounts ₹50.00 ₹50.00 coupon"
                     + " | GST / Tax ₹102.00 2 slab(s) | Overhead ₹0.00 ₹850.00 after overhead | Collected ₹1,052.00 ₹0.00 due | Returns ₹118.00 1 bill(s)",
            TextOf(cut, ".sales-summary-board > div"));
        // Coffee sold 4 and had 1 returned, leaving 3. Net values share out the 50 coupon at 2:1
        // across bill 2: 600 − 33.33 = 566.67 and 300 − 16.67 = 283.33. The tax shown is on net
        // quantities: 54 is 3 × 18.
        Assert.Equal("1 Paneer Tikka - | HSN 2106 3 0 3 ₹566.67 Tax ₹30.00 | 2 Cold Coffee - | HSN 2202 4 1 3 ₹283.33 Tax ₹54.00", TextOf(cut, ".top-items tbody tr"));
        await ClickAsync(cut, ".sales-tabs button", "Settlement");
        // Cash is 774 / 1052 = 73.57%. The 18% slab counts all 4 coffees, 400 taxable and 72 tax,
        // including the returned one.
        Assert.Equal("payments Cash Payment method 1 73.57% ₹774.00 | qr_code_2 Upi Payment method 1 26.43% ₹278.00"
                     + " | workspace_premium Counter Desk Counter Desk 2 bills 7 units ₹0.00 ₹0.00 ₹0.00 ₹0.00"
                     + " | receipt_long CGST + SGST 5% GST slab ₹600.00 2 ₹30.00 | receipt_long CGST + SGST 18% GST slab ₹400.00 2 ₹72.00",
            TextOf(cut, ".sales-report-layout tbody tr"));
        await ClickAsync(cut, ".sales-tabs button", "Offers");
        // One use of SAVE50, taking 50 off a bill of 278.
        Assert.Equal("local_offer SAVE50 Fifty off 1 ₹50.00 ₹278.00", TextOf(cut, ".coupon-table tbody tr"));
        await ClickAsync(cut, ".sales-tabs button", "Trend");
        cut.Find(".trend-detail-toggle").Click();
        // All the bills fall on today, so the trend has one day per table.
        Assert.Equal($"{DateTime.UtcNow:dd MMM yyyy} Main Outlet 2 (1 return) ₹850.00 ₹430.00 ₹0.00 ₹430.00 ₹656.00 ₹0.00 ₹0.00 ₹0.00 Not reconciled"
                     + $" | {DateTime.UtcNow:dd MMM yyyy} 2 ₹1,052.00 ₹50.00 ₹102.00",
            TextOf(cut, ".sales-report-layout tbody tr"));
    }

    [Fact]
    public async Task Going_back_to_another_period_route_reloads_the_report_of_that_period()
    {
        await SellAsync();
        var cut = RenderLoaded();
        var monthStart = DateTime.UtcNow.Date.AddDays(1 - DateTime.UtcNow.Day);

        // Only the route parameter changes, and the page must reload the report for the new
        // period.
        cut.Render(parameters => parameters.Add(page => page.PeriodRoute, "month"));

        cut.WaitForAssertion(() => Assert.Equal($"{monthStart:dd MMM yyyy} - {monthStart.AddMonths(1).AddDays(-1):dd MMM yyyy}", cut.Find(".sales-report-hero-total small").TextContent));
    }

    [Fact]
    public async Task Pdf_prints_and_excel_downloads_the_report()
    {
        await SellAsync();
        // Stubs the print call to succeed. The PDF's HTML is read from the recorded invocation
        // below.
        JSInterop.Setup<bool>("posPrint.printHtml", _ => true).SetResult(true);
        RenderProviders();
        var cut = RenderLoaded();

        await ClickAsync(cut, ".sales-filters button", "Download PDF");
        await ClickAsync(cut, ".sales-filters button", "Download Excel");

        // The second argument of the print call is the report's HTML.
        var html = (string)JSInterop.Invocations["posPrint.printHtml"].Single().Arguments[1]!;
        Assert.Contains("<td>SAVE50</td><td>Fifty off</td><td>1</td><td>₹50.00</td><td>₹278.00</td>", html);
        // The download gets a file name as its first argument and CSV text as its second.
        var download = JSInterop.Invocations["posPrint.downloadText"].Single().Arguments;
        Assert.StartsWith("sales-inventory-performance-", (string)download[0]!);
        Assert.Contains("\"Grand total\",\"₹1,052.00\",\"Collected\",\"₹1,052.00\"", (string)download[1]!);
        Assert.Contains("\"CGST + SGST\",\"18%\",\"₹400.00\",\"₹72.00\",\"2\"", (string)download[1]!);
    }

    [Fact]
    public async Task A_role_without_report_permission_sees_the_restricted_message()
    {
        await SellAsync();
        await SignInStaffAsync("Cashier", "pos.open");
        var cut = Render<SalesReportsPage>();
        cut.WaitForAssertion(() => Assert.StartsWith("Sales report access is restricted for the Cashier role.", cut.FindComponent<MudAlert>().Find(".mud-alert-message").TextContent.Trim()));
        // The page still renders its header with an empty total of 0 bills.
        Assert.Contains("0 bills", cut.Find(".sales-report-hero-total").TextContent);
    }

    /// <summary>
    /// Waits for "2 bills", the count of sales bills excluding the return, and for no ReportLoader
    /// left, so the figures are final.
    /// </summary>
    private IRenderedComponent<SalesReportsPage> RenderLoaded()
    {
        var cut = Render<SalesReportsPage>();
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("2 bills", cut.Find(".sales-report-hero-total").TextContent);
            Assert.Empty(cut.FindComponents<ReportLoader>());
        });
        return cut;
    }
}
