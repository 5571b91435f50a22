/*
 * Shows a sales report page only to users whose role or permissions allow it. The period comes
 * from the route, and the page loads currency settings, the outlet list and a sales report through
 * API clients. Period buttons and route changes set `_period` and reload the report. Helpers turn
 * `_report` into CSS classes, formatted money and trend-chart bar heights. The two exports build
 * matching table sets from the same `_report`: HTML sent to a JS print function, and a quoted CSV
 * sent to a JS download function.
 */
using System.Net;
using System.Text;
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
public partial class SalesReportsPage : ComponentBase
{
    /// <summary>
    /// Starts as an empty DTO so the markup and the computed properties have an object to read
    /// before the first load finishes or when access is denied.
    /// </summary>
    private SalesReportDto _report = new();
    private List<OutletDto> _outlets = new();
    /// <summary>
    /// The consts can be used here before they are declared because they are compile-time
    /// constants; this array is the list of period choices, in this order.
    /// </summary>
    private static readonly string[] Periods = [TodayPeriod, MonthPeriod, QuarterPeriod, YearPeriod, CustomPeriod];
    /// <summary>
    /// Always one of the five canonical period names, because every assignment after the default
    /// goes through NormalizePeriod.
    /// </summary>
    private string _period = TodayPeriod;
    private const string TodayPeriod = "Today";
    private const string MonthPeriod = "Month";
    private const string QuarterPeriod = "Quarter";
    private const string YearPeriod = "Year";
    private const string CustomPeriod = "Custom";
    /// <summary>
    /// These dates are sent to the API only when `_period` is Custom; for other periods they are
    /// kept but ignored.
    /// </summary>
    private DateTime? _fromDate = DateTime.Today;
    private DateTime? _toDate = DateTime.Today;
    /// <summary>
    /// Zero or a negative value means all outlets and is sent as a null OutletId.
    /// </summary>
    private int _outletId;
    /// <summary>
    /// Both LoadOutletsAsync and LoadAsync overwrite this, so during initialisation an
    /// outlet-loading error is replaced by the report call's message, which may be null.
    /// </summary>
    private string? _errorMessage;
    private bool _isLoading;
    /// <summary>
    /// Compared with the tab constants case-insensitively by ReportTabClass.
    /// </summary>
    private string _activeReportTab = SalesPerformanceTab;
    private const string SalesPerformanceTab = "performance";
    private const string SalesSettlementTab = "settlement";
    private const string SalesOffersTab = "offers";
    private const string SalesTrendTab = "trend";
    private bool _showTrendDetails;

    [Inject]
    private IClientAuthService AuthService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    [Inject]
    private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;

    [Inject]
    private InvoicesApiClient InvoicesApiClient { get; set; } = default!;

    /// <summary>
    /// True when the summary counts any invoice, any top item exists, or any trend day has bills.
    /// </summary>
    private bool HasReportData => _report.Summary.InvoiceCount > 0 ||
        _report.TopItems.Any() ||
        _report.DailyTrend.Any(row => row.InvoiceCount > 0);

    /// <summary>
    /// Drops days with no bills and a zero total, then sorts by date ascending. The list is rebuilt
    /// on every access, so each summary property and each TrendBarHeight call filters and sorts
    /// again.
    /// </summary>
    private List<SalesDailyTrendDto> ActiveTrendRows => _report.DailyTrend
        .Where(row => row.InvoiceCount > 0 || row.GrandTotal != 0)
        .OrderBy(row => row.Date)
        .ToList();

    private decimal TrendSalesTotal => ActiveTrendRows.Sum(row => row.GrandTotal);
    private int TrendBillTotal => ActiveTrendRows.Sum(row => row.InvoiceCount);

    /// <summary>
    /// Returns 0 when there are no active days, which avoids a division by zero. Example: active
    /// days of 300 and 500 give 800 / 2 = 400.
    /// </summary>
    private decimal TrendDailyAverage => ActiveTrendRows.Count == 0
        ? 0
        : TrendSalesTotal / ActiveTrendRows.Count;

    /// <summary>
    /// Picks the day with the highest GrandTotal. OrderByDescending is a stable sort, so on a tie
    /// the earlier date wins. Shows "—" when no day is active.
    /// </summary>
    private string BestTrendDayLabel => ActiveTrendRows
        .OrderByDescending(row => row.GrandTotal)
        .FirstOrDefault()?.Date.ToString("dd MMM") ?? "—";

    /// <summary>
    /// Any value that NormalizePeriod does not recognise becomes Today.
    /// </summary>
    [Parameter]
    public string? PeriodRoute { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The spinner is rendered before the first await, so it stays visible while the user and
        // the data load.
        _isLoading = true;
        await InvokeAsync(StateHasChanged);

        var user = await AuthService.GetCurrentUserAsync();
        // On the denied path the outlets and the report are never requested, so `_report` stays
        // empty and only the message is shown.
        if (!CanViewSalesReports(user))
        {
            // The label falls back from RoleName to RoleCode, and then to the word "current" when
            // both are missing.
            var role = !string.IsNullOrWhiteSpace(user?.RoleName)
                ? user!.RoleName
                : user?.RoleCode ?? "current";

            _errorMessage = $"Sales report access is restricted for the {role} role. Your operational pages remain available, but business-wide revenue, profit, tax, discount, and employee performance totals require View sales reports or View reports. Ask the Owner Admin to grant the appropriate report permission, then sign out and sign in again.";
            _isLoading = false;
            return;
        }

        // Order matters: the period must be set before LoadAsync builds the request, and currency
        // settings are loaded before any report figure is formatted with Money.
        ApplyPeriodFromRoute();
        await CurrencyDisplay.LoadAsync();
        await LoadOutletsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// A null user is denied. Access is granted for the SuperAdmin user type, the OWNER role code,
    /// the "*" wildcard permission, or either report permission, and all comparisons ignore case.
    /// </summary>
    private static bool CanViewSalesReports(AuthUserDto? user)
    {
        return user is not null &&
               (user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
                || user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("reports.view", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("reports.sales.view", StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Blazor calls this after OnInitializedAsync and on every later parameter change. The route is
    /// already applied during init, so the period matches and no second load runs. After
    /// SetPeriodAsync navigates, the new route normalises to the period it already set, so that
    /// load is not repeated here either.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var period = _period;
        ApplyPeriodFromRoute();
        // The user is fetched again and checked, so a route change cannot load the report for
        // someone the init check denied.
        if (_period != period && CanViewSalesReports(await AuthService.GetCurrentUserAsync())) await LoadAsync();
    }

    private async Task LoadOutletsAsync()
    {
        var result = await OwnerAdminApiClient.GetOutletsAsync();
        // A null payload becomes an empty list, so the outlet selector and SelectedOutletLabel
        // never see null.
        _outlets = result.Data ?? new List<OutletDto>();
        _errorMessage = result.ErrorMessage;
    }

    private async Task LoadAsync()
    {
        // Only checked when both dates are set. When From is after To, the warning is shown and
        // the previous report stays on screen without a request.
        if (_period == CustomPeriod && _fromDate.HasValue && _toDate.HasValue &&
            _fromDate.Value > _toDate.Value)
        {
            Snackbar.Add("From date cannot be after to date.", Severity.Warning);
            return;
        }

        _isLoading = true;
        // Rendering through InvokeAsync makes the spinner appear before the API call is awaited.
        await InvokeAsync(StateHasChanged);

        // The finally block clears the loading flag even if the API call throws; the exception
        // itself still propagates to the caller.
        try
        {
            var result = await InvoicesApiClient.GetSalesReportAsync(new SalesReportRequestDto
            {
                Period = _period,
                FromDate = _period == CustomPeriod ? _fromDate : null,
                ToDate = _period == CustomPeriod ? _toDate : null,
                OutletId = _outletId <= 0 ? null : _outletId
            });

            // Both fields are replaced on every load. A null payload becomes an empty report, so
            // figures from the previous filter are not left on screen.
            _errorMessage = result.ErrorMessage;
            _report = result.Data ?? new SalesReportDto();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Sets the period and reloads directly, and also updates the URL. Example: "Quarter" navigates
    /// to /reports/sales/quarter, which NormalizePeriod maps back to Quarter when the route is read
    /// again.
    /// </summary>
    private async Task SetPeriodAsync(string period)
    {
        _period = NormalizePeriod(period);
        NavigationManager.NavigateTo($"/reports/sales/{_period.ToLowerInvariant()}");
        await LoadAsync();
    }

    /// <summary>
    /// An empty or whitespace route leaves the current period unchanged.
    /// </summary>
    private void ApplyPeriodFromRoute()
    {
        if (!string.IsNullOrWhiteSpace(PeriodRoute))
        {
            _period = NormalizePeriod(PeriodRoute);
        }
    }

    /// <summary>
    /// Accepts the canonical names plus the aliases "monthly", "quarterly", "annual" and
    /// "annually", all case-insensitive. Null, "today" and any unknown value such as "week" fall
    /// through to Today.
    /// </summary>
    private static string NormalizePeriod(string? period)
    {
        if (string.Equals(period, MonthPeriod, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "monthly", StringComparison.OrdinalIgnoreCase))
        {
            return MonthPeriod;
        }

        if (string.Equals(period, QuarterPeriod, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "quarterly", StringComparison.OrdinalIgnoreCase))
        {
            return QuarterPeriod;
        }

        if (string.Equals(period, YearPeriod, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "annual", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "annually", StringComparison.OrdinalIgnoreCase))
        {
            return YearPeriod;
        }

        if (string.Equals(period, CustomPeriod, StringComparison.OrdinalIgnoreCase))
        {
            return CustomPeriod;
        }

        return TodayPeriod;
    }

    /// <summary>
    /// Returns "active" only for the period matching the current selection, so only that button is
    /// highlighted.
    /// </summary>
    private string PeriodClass(string period)
    {
        return string.Equals(_period, period, StringComparison.OrdinalIgnoreCase) ? "active" : "";
    }

    private string ReportTabClass(string tab)
    {
        return string.Equals(_activeReportTab, tab, StringComparison.OrdinalIgnoreCase) ? "active" : "";
    }

    /// <summary>
    /// The settlement badge adds three collections together, so 3 payments, 2 tax rows and 4
    /// commission rows show "9 rows". The trend badge counts reconciliation rows, not DailyTrend
    /// rows.
    /// </summary>
    private string ReportTabBadge(string tab)
    {
        return tab switch
        {
            SalesPerformanceTab => $"{_report.TopItems.Count} items",
            SalesSettlementTab => $"{_report.Payments.Count + _report.Taxes.Count + _report.EmployeeCommissions.Count} rows",
            SalesOffersTab => $"{_report.Coupons.Count} coupons",
            SalesTrendTab => $"{_report.DailyReconciliation.Count} outlet-days",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Relies on CurrencyDisplay.LoadAsync having run during initialisation.
    /// </summary>
    private string Money(decimal value)
    {
        return CurrencyDisplay.Format(value);
    }

    private void ToggleTrendDetails()
    {
        _showTrendDetails = !_showTrendDetails;
    }

    /// <summary>
    /// Scales a day's total as a percentage of the largest active day, rounds it, and clamps it to
    /// 4..100 so small days stay visible. Example: with a max of 800, a value of 200 gives 25, and
    /// 10 gives 1.25, which rounds to 1 and is raised to 4. A zero or negative max, or no active
    /// days, gives "4".
    /// </summary>
    private string TrendBarHeight(decimal value)
    {
        var maxValue = ActiveTrendRows.Count == 0
            ? 0
            : ActiveTrendRows.Max(row => row.GrandTotal);

        if (maxValue <= 0)
        {
            return "4";
        }

        // Math.Round on a decimal uses banker's rounding, so 12.5 becomes 12. A negative value
        // ends below 4 and is raised to 4.
        var height = Math.Max(4, Math.Min(100, Math.Round(value * 100 / maxValue, 0)));
        // Invariant culture keeps the digits free of culture-specific formatting when the value is
        // used in markup.
        return height.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Puts an explicit sign in front of the formatted absolute value, so -150 becomes "-" plus
    /// Money(150). Zero is shown without a sign.
    /// </summary>
    private string SignedMoney(decimal value)
    {
        if (value == 0)
        {
            return Money(0);
        }

        var prefix = value > 0 ? "+" : "-";
        return prefix + Money(Math.Abs(value));
    }

    /// <summary>
    /// Any variance with an absolute value under 0.01 counts as reconciled.
    /// </summary>
    private static string VarianceValueClass(decimal value)
    {
        return Math.Abs(value) < 0.01m ? "reconciliation-ok" : "reconciliation-alert";
    }

    /// <summary>
    /// Only negative values are flagged; zero profit counts as ok.
    /// </summary>
    private static string ProfitValueClass(decimal value)
    {
        return value < 0 ? "reconciliation-alert" : "reconciliation-ok";
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any unlisted status gets "pending", the same class as
    /// "Shared overhead".
    /// </summary>
    private static string ReconciliationClass(string status)
    {
        return status switch
        {
            "Matched" => "matched",
            "Shift open" => "open",
            "Review variance" => "review",
            "Shared overhead" => "pending",
            _ => "pending"
        };
    }

    private static string DisplayOrDash(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "-" : value;
    }

    /// <summary>
    /// The checks run in order and match substrings ignoring case. "Credit Card" therefore hits
    /// "card" first and gets the card icon, while a plain "Credit" method gets the wallet icon.
    /// Null or unmatched methods get the generic icon.
    /// </summary>
    private static string PaymentIcon(string? method)
    {
        var normalized = method ?? string.Empty;

        if (normalized.Contains("card", StringComparison.OrdinalIgnoreCase))
        {
            return "credit_card";
        }

        if (normalized.Contains("upi", StringComparison.OrdinalIgnoreCase) ||
            normalized.Contains("qr", StringComparison.OrdinalIgnoreCase))
        {
            return "qr_code_2";
        }

        if (normalized.Contains("credit", StringComparison.OrdinalIgnoreCase))
        {
            return "account_balance_wallet";
        }

        return "payments";
    }

    /// <summary>
    /// The JS function returns whether its print window opened, and that flag picks either the
    /// save-as-PDF hint or the popup-blocked warning.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        var html = BuildReportHtml();
        var opened = await JSRuntime.InvokeAsync<bool>(
            "posPrint.printHtml",
            "Sales and Inventory Performance Report",
            html,
            "report");

        Snackbar.Add(
            opened ? "Sales performance report opened. Choose Save as PDF to download." : "Browser blocked the PDF window. Allow popups and try again.",
            opened ? Severity.Success : Severity.Warning);
    }

    private void GoBack()
    {
        NavigationManager.NavigateTo("/reports");
    }

    private async Task ExportExcelAsync()
    {
        var csv = BuildReportCsv();
        // The file name carries a local-time stamp in yyyyMMdd-HHmm form, so exports made in
        // different minutes do not share a name.
        var fileName = $"sales-inventory-performance-{DateTime.Now:yyyyMMdd-HHmm}.csv";

        await JSRuntime.InvokeVoidAsync(
            "posPrint.downloadText",
            fileName,
            csv,
            "text/csv;charset=utf-8");

        // Shown only after the JS call returns; a JS failure throws before this line is reached.
        Snackbar.Add("Sales performance Excel CSV downloaded.", Severity.Success);
    }

    /// <summary>
    /// Every dynamic value, title and header goes through Html before it reaches the markup. The
    /// sections appear in the same order as in BuildReportCsv, so a change to one export usually
    /// needs the same change in the other.
    /// </summary>
    private string BuildReportHtml()
    {
        var builder = new StringBuilder();
        builder.Append("<main class=\"sales-performance-print\">")
            .Append("<header class=\"report-header\"><div><span>Sales Report</span><h1>Sales and Inventory Performance</h1><p>")
            .Append(Html(_report.RangeLabel)).Append(" | ").Append(Html(SelectedOutletLabel))
            .Append("</p><p>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm")))
            .Append("</p></div><div class=\"report-total\"><small>Total sales</small><strong>")
            .Append(Html(Money(_report.Summary.GrandTotal)))
            .Append("</strong></div></header>");

        // Each row holds two metric/value pairs side by side, which makes four columns. The
        // "Discounts" cell shows BillDiscount.
        AppendTable(builder, "Performance Summary", ["Metric", "Value", "Metric", "Value"],
        [
            ["Invoices", _report.Summary.InvoiceCount.ToString(), "Average bill", Money(_report.Summary.AverageBill)],
            ["Gross sales", Money(_report.Summary.GrossSales), "Net sales before GST", Money(_report.Summary.NetSalesBeforeTax)],
            ["Discounts", Money(_report.Summary.BillDiscount), "GST / Tax", Money(_report.Summary.Tax)],
            ["Grand total", Money(_report.Summary.GrandTotal), "Collected", Money(_report.Summary.PaidAmount)],
            ["Operating expenses", Money(_report.Summary.OperatingExpenses), "Expense GST / Tax", Money(_report.Summary.OperatingExpenseTax)],
            ["Net after overhead", Money(_report.Summary.NetSalesAfterOperatingExpenses), "Credit due", Money(_report.Summary.CreditDue)],
            ["Return amount", Money(_report.Summary.ReturnAmount), "Refunded amount", Money(_report.Summary.RefundedAmount)],
            ["Qty sold / returned", $"{_report.Summary.QuantitySold} / {_report.Summary.QuantityReturned}", "Report note", "Overhead is shown for profitability, not sales tax filing."]
        ]);

        AppendTable(builder, "Discount and Offer Performance", ["Type", "Amount", "Note"],
        [
            ["Bill discount", Money(_report.Summary.BillDiscount), "Total bill-level discount"],
            ["Manual discount", Money(_report.Summary.ManualDiscount), "Manual cashier/manager discount"],
            ["Coupon discount", Money(_report.Summary.CouponDiscount), "Coupon redeemed discount"],
            ["Line discount", Money(_report.Summary.LineDiscount), "Item/line-level discount"]
        ]);

        AppendTable(builder, "Payment Details", ["Method", "Transactions", "Amount", "Share"],
            _report.Payments.Select(payment => new[]
            {
                payment.MethodName,
                payment.Transactions.ToString(),
                Money(payment.Amount),
                $"{payment.Percentage:0.##}%"
            }));

        AppendTable(builder, "Employee Sales Commission", ["Employee", "Role", "Bills", "Units", "Eligible Sales", "Earned", "Returns", "Net Payable"],
            _report.EmployeeCommissions.Select(row => new[]
            {
                row.EmployeeName, row.EmployeeRole, row.InvoiceCount.ToString(), row.UnitsSold.ToString(),
                Money(row.EligibleSales), Money(row.GrossCommission), Money(row.ReturnReversal), Money(row.NetCommission)
            }));

        AppendTable(builder, "GST Breakup", ["GST Type", "Rate", "Taxable", "Tax", "Lines"],
            _report.Taxes.Select(tax => new[]
            {
                tax.GstType,
                $"{tax.TaxRate:0.##}%",
                Money(tax.TaxableAmount),
                Money(tax.TaxAmount),
                tax.LineCount.ToString()
            }));

        AppendTable(builder, "Top Selling Items", ["Item", "Variant", "HSN", "Sold", "Returned", "Net Qty", "Gross Sales", "Net Sales", "Tax"],
            _report.TopItems.Select(item => new[]
            {
                item.ProductName,
                DisplayOrDash(item.VariantName),
                DisplayOrDash(item.HsnCode),
                item.SoldQuantity.ToString(),
                item.ReturnedQuantity.ToString(),
                item.NetQuantity.ToString(),
                Money(item.GrossSales),
                Money(item.NetSales),
                Money(item.TaxAmount)
            }));

        AppendTable(builder, "Coupon Redemption Performance", ["Coupon", "Name", "Redemptions", "Discount", "Sales After Discount"],
            _report.Coupons.Select(coupon => new[]
            {
                coupon.Code,
                coupon.Name,
                coupon.Redemptions.ToString(),
                Money(coupon.DiscountAmount),
                Money(coupon.SalesAfterDiscount)
            }));

        AppendTable(builder, "Returns and Credit Settlement", ["Metric", "Value"],
        [
            ["Return bills", _report.Summary.ReturnCount.ToString()],
            ["Return amount", Money(_report.Summary.ReturnAmount)],
            ["Refunded amount", Money(_report.Summary.RefundedAmount)],
            ["Credit due", Money(_report.Summary.CreditDue)],
            ["Paid amount", Money(_report.Summary.PaidAmount)],
        ]);

        AppendTable(builder, "Operating Expense Impact", ["Metric", "Value"],
        [
            ["Recorded overhead before GST", Money(_report.Summary.OperatingExpenses)],
            ["Expense GST / tax", Money(_report.Summary.OperatingExpenseTax)],
            ["Sales after recorded overhead", Money(_report.Summary.NetSalesAfterOperatingExpenses)],
        ]);

        AppendTable(builder, "Daily Outlet Profit and Shift Reconciliation", ["Date", "Outlet", "Bills", "Net Sales", "Gross Profit", "Expenses", "Net Profit", "Expected Cash", "Counted Cash", "Cash Variance", "Shift Sales Variance", "Status"],
            _report.DailyReconciliation.Select(row => new[]
            {
                row.BusinessDate.ToString("dd MMM yyyy"),
                row.OutletName,
                row.InvoiceCount.ToString(),
                Money(row.NetSales),
                Money(row.GrossProfit),
                Money(row.OperatingExpenses),
                Money(row.NetProfit),
                Money(row.ExpectedCash),
                Money(row.CountedCash),
                SignedMoney(row.CashVariance),
                SignedMoney(row.ShiftSalesVariance),
                row.ReconciliationStatus
            }));

        // This filter is broader than ActiveTrendRows: it also keeps days that have only a
        // discount or tax amount and no bills or total.
        AppendTable(builder, "Daily Sales Trend", ["Date", "Bills", "Sales", "Discount", "GST"],
            _report.DailyTrend
                .Where(row => row.InvoiceCount > 0 || row.GrandTotal != 0 || row.Discount != 0 || row.Tax != 0)
                .OrderBy(row => row.Date)
                .Select(row => new[]
            {
                row.Date.ToString("dd MMM yyyy"),
                row.InvoiceCount.ToString(),
                Money(row.GrandTotal),
                Money(row.Discount),
                Money(row.Tax)
            }));

        builder.Append("<footer>End of sales and inventory performance report</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// An outlet ID that is not in the loaded list gives the generic "Selected outlet" label
    /// instead of failing.
    /// </summary>
    private string SelectedOutletLabel
    {
        get
        {
            if (_outletId <= 0)
            {
                return "All outlets";
            }

            var outlet = _outlets.FirstOrDefault(outlet => outlet.Id == _outletId);
            return outlet is null ? "Selected outlet" : $"{outlet.Name} ({outlet.Code})";
        }
    }

    private string BuildReportCsv()
    {
        var builder = new StringBuilder();
        // The byte-order mark lets spreadsheet programs detect the UTF-8 encoding, so currency
        // symbols and other non-ASCII text show correctly.
        builder.Append('\uFEFF');
        AppendCsvTitle(builder, "Sales and Inventory Performance");
        AppendCsvRow(builder, ["Range", _report.RangeLabel]);
        AppendCsvRow(builder, ["Outlet", SelectedOutletLabel]);
        AppendCsvRow(builder, ["Generated", DateTime.Now.ToString("dd MMM yyyy HH:mm")]);
        // A blank line separates the header block from the first table; AppendCsvTable ends each
        // table with one as well.
        builder.AppendLine();

        // Mirrors the HTML summary table, cell for cell.
        AppendCsvTable(builder, "Performance Summary", ["Metric", "Value", "Metric", "Value"],
        [
            ["Invoices", _report.Summary.InvoiceCount.ToString(), "Average bill", Money(_report.Summary.AverageBill)],
            ["Gross sales", Money(_report.Summary.GrossSales), "Net sales before GST", Money(_report.Summary.NetSalesBeforeTax)],
            ["Discounts", Money(_report.Summary.BillDiscount), "GST / Tax", Money(_report.Summary.Tax)],
            ["Grand total", Money(_report.Summary.GrandTotal), "Collected", Money(_report.Summary.PaidAmount)],
            ["Operating expenses", Money(_report.Summary.OperatingExpenses), "Expense GST / Tax", Money(_report.Summary.OperatingExpenseTax)],
            ["Net after overhead", Money(_report.Summary.NetSalesAfterOperatingExpenses), "Credit due", Money(_report.Summary.CreditDue)],
            ["Return amount", Money(_report.Summary.ReturnAmount), "Refunded amount", Money(_report.Summary.RefundedAmount)],
            ["Qty sold / returned", $"{_report.Summary.QuantitySold} / {_report.Summary.QuantityReturned}", "Report note", "Overhead is shown for profitability, not sales tax filing."],
        ]);

        AppendCsvTable(builder, "Discount and Offer Performance", ["Type", "Amount", "Note"],
        [
            ["Bill discount", Money(_report.Summary.BillDiscount), "Total bill-level discount"],
            ["Manual discount", Money(_report.Summary.ManualDiscount), "Manual cashier/manager discount"],
            ["Coupon discount", Money(_report.Summary.CouponDiscount), "Coupon redeemed discount"],
            ["Line discount", Money(_report.Summary.LineDiscount), "Item/line-level discount"],
        ]);

        AppendCsvTable(builder, "Payment Details", ["Method", "Transactions", "Amount", "Share"],
            _report.Payments.Select(payment => new[]
            {
                payment.MethodName,
                payment.Transactions.ToString(),
                Money(payment.Amount),
                $"{payment.Percentage:0.##}%"
            }));

        AppendCsvTable(builder, "Employee Sales Commission", ["Employee", "Role", "Bills", "Units", "Eligible Sales", "Earned", "Returns", "Net Payable"],
            _report.EmployeeCommissions.Select(row => new[]
            {
                row.EmployeeName, row.EmployeeRole, row.InvoiceCount.ToString(), row.UnitsSold.ToString(),
                Money(row.EligibleSales), Money(row.GrossCommission), Money(row.ReturnReversal), Money(row.NetCommission)
            }));

        AppendCsvTable(builder, "GST Breakup", ["GST Type", "Rate", "Taxable", "Tax", "Lines"],
            _report.Taxes.Select(tax => new[]
            {
                tax.GstType,
                $"{tax.TaxRate:0.##}%",
                Money(tax.TaxableAmount),
                Money(tax.TaxAmount),
                tax.LineCount.ToString()
            }));

        AppendCsvTable(builder, "Top Selling Items", ["Item", "Variant", "HSN", "Sold", "Returned", "Net Qty", "Gross Sales", "Net Sales", "Tax"],
            _report.TopItems.Select(item => new[]
            {
                item.ProductName,
                DisplayOrDash(item.VariantName),
                DisplayOrDash(item.HsnCode),
                item.SoldQuantity.ToString(),
                item.ReturnedQuantity.ToString(),
                item.NetQuantity.ToString(),
                Money(item.GrossSales),
                Money(item.NetSales),
                Money(item.TaxAmount)
            }));

        AppendCsvTable(builder, "Coupon Redemption Performance", ["Coupon", "Name", "Redemptions", "Discount", "Sales After Discount"],
            _report.Coupons.Select(coupon => new[]
            {
                coupon.Code,
                coupon.Name,
                coupon.Redemptions.ToString(),
                Money(coupon.DiscountAmount),
                Money(coupon.SalesAfterDiscount)
            }));

        AppendCsvTable(builder, "Returns and Credit Settlement", ["Metric", "Value"],
        [
            ["Return bills", _report.Summary.ReturnCount.ToString()],
            ["Return amount", Money(_report.Summary.ReturnAmount)],
            ["Refunded amount", Money(_report.Summary.RefundedAmount)],
            ["Credit due", Money(_report.Summary.CreditDue)],
            ["Paid amount", Money(_report.Summary.PaidAmount)],
        ]);

        AppendCsvTable(builder, "Operating Expense Impact", ["Metric", "Value"],
        [
            ["Recorded overhead before GST", Money(_report.Summary.OperatingExpenses)],
            ["Expense GST / tax", Money(_report.Summary.OperatingExpenseTax)],
            ["Sales after recorded overhead", Money(_report.Summary.NetSalesAfterOperatingExpenses)],
        ]);

        AppendCsvTable(builder, "Daily Outlet Profit and Shift Reconciliation", ["Date", "Outlet", "Bills", "Net Sales", "Gross Profit", "Expenses", "Net Profit", "Expected Cash", "Counted Cash", "Cash Variance", "Shift Sales Variance", "Status"],
            _report.DailyReconciliation.Select(row => new[]
            {
                row.BusinessDate.ToString("dd MMM yyyy"),
                row.OutletName,
                row.InvoiceCount.ToString(),
                Money(row.NetSales),
                Money(row.GrossProfit),
                Money(row.OperatingExpenses),
                Money(row.NetProfit),
                Money(row.ExpectedCash),
                Money(row.CountedCash),
                SignedMoney(row.CashVariance),
                SignedMoney(row.ShiftSalesVariance),
                row.ReconciliationStatus
            }));

        // Uses the same broader day filter as the HTML export.
        AppendCsvTable(builder, "Daily Sales Trend", ["Date", "Bills", "Sales", "Discount", "GST"],
            _report.DailyTrend
                .Where(row => row.InvoiceCount > 0 || row.GrandTotal != 0 || row.Discount != 0 || row.Tax != 0)
                .OrderBy(row => row.Date)
                .Select(row => new[]
            {
                row.Date.ToString("dd MMM yyyy"),
                row.InvoiceCount.ToString(),
                Money(row.GrandTotal),
                Money(row.Discount),
                Money(row.Tax)
            }));

        return builder.ToString();
    }

    /// <summary>
    /// Rows may be a lazy LINQ query, so they are counted while they are written instead of being
    /// enumerated twice. Headers are enumerated twice, once for the header cells and once for the
    /// colspan.
    /// </summary>
    private static void AppendTable(StringBuilder builder, string title, IEnumerable<string> headers, IEnumerable<string[]> rows)
    {
        builder.Append("<section class=\"section report-section\"><h2>")
            .Append(Html(title))
            .Append("</h2><table><thead><tr>");

        foreach (var header in headers)
        {
            builder.Append("<th>").Append(Html(header)).Append("</th>");
        }

        builder.Append("</tr></thead><tbody>");
        var rowCount = 0;
        foreach (var row in rows)
        {
            rowCount++;
            builder.Append("<tr>");
            foreach (var cell in row)
            {
                builder.Append("<td>").Append(Html(cell)).Append("</td>");
            }

            builder.Append("</tr>");
        }

        // With no rows, one placeholder cell spans every header column, so the table keeps its
        // width.
        if (rowCount == 0)
        {
            builder.Append("<tr><td colspan=\"")
                .Append(headers.Count())
                .Append("\">No data available for the selected filter.</td></tr>");
        }

        builder.Append("</tbody></table></section>");
    }

    /// <summary>
    /// Null becomes an empty string before encoding, so missing DTO fields render as empty cells.
    /// </summary>
    private static string Html(string? value)
    {
        return WebUtility.HtmlEncode(value ?? string.Empty);
    }

    private static void AppendCsvTitle(StringBuilder builder, string title)
    {
        AppendCsvRow(builder, [title]);
    }

    /// <summary>
    /// Each table is written as a title row, a header row, the data rows (or one placeholder row)
    /// and a closing blank line.
    /// </summary>
    private static void AppendCsvTable(StringBuilder builder, string title, IEnumerable<string> headers, IEnumerable<string[]> rows)
    {
        AppendCsvTitle(builder, title);
        AppendCsvRow(builder, headers);
        var rowCount = 0;
        foreach (var row in rows)
        {
            rowCount++;
            AppendCsvRow(builder, row);
        }

        if (rowCount == 0)
        {
            AppendCsvRow(builder, ["No data available for the selected filter."]);
        }

        builder.AppendLine();
    }

    private static void AppendCsvRow(StringBuilder builder, IEnumerable<string> cells)
    {
        // AppendLine ends each record with the platform newline.
        builder.AppendLine(string.Join(",", cells.Select(Csv)));
    }

    /// <summary>
    /// Every cell is quoted and inner quotes are doubled, so He said "hi" becomes "He said ""hi""".
    /// Quoting every cell also keeps commas inside formatted money from splitting it into extra
    /// columns.
    /// </summary>
    private static string Csv(string? value)
    {
        var text = value ?? string.Empty;
        return "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
