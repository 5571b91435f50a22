/*
 * Renders a reports hub as a routed Blazor page. A fixed catalog of report cards is first narrowed
 * to the ones the signed-in user may open, then by a category tab and a free-text search. The
 * result is paged into a card grid, with a pager and summary count tiles. The current user is
 * loaded once in OnInitializedAsync, and every permission check reads that cached value, so no
 * cards appear until it arrives. The search, category and page-size handlers all reset the page
 * index, and the derived properties recompute the filtered list on every read. Markup is built by
 * hand with RenderTreeBuilder, with static HTML and a style block held in string constants.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Reached at /reports inside the shared POS layout. Authorize marks the page as needing an
/// authenticated user, while the visibility of each card is decided separately by CanReport.
/// </summary>
[Route("/reports")]
[Layout(typeof(POS.Shared.Components.Layout.PosMainLayout))]
[Authorize]
public class ReportsPage : ComponentBase
{
    /// <summary>
    /// Category names serve as tab labels, card captions and filter keys. FilteredReports compares
    /// them by exact ordinal equality, so a catalog entry must use one of these constants to be
    /// reachable from a tab. AllCategory is a sentinel that turns the category filter off; no card
    /// carries it.
    /// </summary>
    private const string AllCategory = "All";
    private const string FinanceCategory = "Finance";
    private const string InventoryCategory = "Inventory";
    private const string TaxCategory = "Tax";
    private const string OperationsCategory = "Operations";

    /// <summary>
    /// Source of the current user, set by injection before OnInitializedAsync runs, which is why
    /// the initialiser uses the null-forgiving operator.
    /// </summary>
    [Inject] private IClientAuthService AuthService { get; set; } = null!;
    /// <summary>
    /// Raw search text as typed; FilteredReports treats empty or whitespace-only text as no search
    /// at all.
    /// </summary>
    private string _search = string.Empty;
    /// <summary>
    /// Selected tab; it starts at AllCategory, so the first render applies no category filter.
    /// </summary>
    private string _category = AllCategory;
    /// <summary>
    /// Zero-based page index. PreviousPage and NextPage keep it within 0..TotalPages-1, and it is
    /// reset to 0 whenever the filter or page size changes, because an old index could point past
    /// the end of a shorter list.
    /// </summary>
    private int _page;
    /// <summary>
    /// Cards per page; starts at 6 and is changed only through OnPageSizeChanged, whose select
    /// offers 3, 6, 9 and 12.
    /// </summary>
    private int _pageSize = 6;
    /// <summary>
    /// Null until OnInitializedAsync completes. While it is null, CanReport returns false for every
    /// permission, so a render in that window shows no cards, zero counts and the empty-state
    /// message.
    /// </summary>
    private AuthUserDto? _user;

    /// <summary>
    /// Every report card, in display order. Each entry carries a Permission that CanReport checks
    /// and a Tone that becomes a CSS class (finance, stock or audit) for the card accent. Of the 13
    /// entries, six are Finance, four Inventory, one Tax and two Operations, which are the numbers
    /// the Financial and Inventory tiles show for a user who can see everything. Note the Tax card
    /// uses the finance tone.
    /// </summary>
    private static readonly ReportCard[] ReportCatalog =
    [
        new("Sales Reports", FinanceCategory, "/reports/sales", "analytics", "Sales, payments, taxes, discounts, returns and top products for every business profile.", "Live sales", "finance", "reports.sales.view"),
        new("Profit & Loss", FinanceCategory, "/reports/profit-loss", "show_chart", "Net P&L from sales, returns, discounts, purchase cost, operating expenses and product/category margins.", "Net margin", "finance", "reports.sales.view"),
        new("Operating Expenses", FinanceCategory, "/owner-admin/operating-expenses", "payments", "Rent, salary, packaging, commissions, wastage, utilities and overhead ledger feeding net profit.", "Expense control", "finance", "reports.view"),
        new("GST Filing Reports", TaxCategory, "/reports/tax", "request_quote", "GSTR outward supplies, inward purchases, summaries, HSN and filing registers when GST is enabled.", "GSTR ready", "finance", "reports.tax.view"),
        new("Inventory Valuation", InventoryCategory, "/reports/inventory/valuation", "inventory", "Stock quantity, purchase value, retail value, margin, GST profile and item master snapshot.", "Stock value", "stock", "reports.inventory.view"),
        new("Reorder Plan", InventoryCategory, "/reports/inventory/reorder", "add_shopping_cart", "Low-stock planning by supplier, reorder priority, suggested quantity and PO draft creation.", "Purchase plan", "stock", "reports.inventory.view"),
        new("Ageing & Slow Movers", InventoryCategory, "/reports/inventory/ageing", "schedule", "Dormant stock, slow movers, blocked cash, last sale age and suggested actions.", "Stock risk", "stock", "reports.inventory.view"),
        new("Stock Ledger", InventoryCategory, "/reports/inventory/ledger", "history", "Product-wise stock-in, stock-out, adjustments, references and running balance audit.", "Movement log", "stock", "reports.inventory.view"),
        new("Sales History", OperationsCategory, "/reports/sales-history", "receipt_long", "Invoice list, dues, refunds, receipt reprint, coupon usage and sales return settlement.", "Invoice register", "audit", "reports.sales.view"),
        new("Credit Ledger", FinanceCategory, "/reports/credit-ledger", "account_balance_wallet", "Customer-wise unpaid and partially paid invoices for credit follow-up and collection.", "Due audit", "finance", "reports.sales.view"),
        new("Refund Settlements", FinanceCategory, "/reports/refund-settlements", "currency_exchange", "Sales return refunds, original invoice links, refunded amount and pending settlement.", "Refund audit", "finance", "reports.sales.view"),
        new("Coupon Redemptions", FinanceCategory, "/reports/coupon-redemptions", "local_offer", "Coupon usage by invoice, customer, date, discount amount and final bill total.", "Offer audit", "finance", "reports.sales.view"),
        new("Shift Reports", OperationsCategory, "/reports/shift-history", "point_of_sale", "Cashier shift opening, reconciliation, payment breakup and counter settlement review.", "Shift close", "audit", "finance.shift.history.view")
    ];

    /// <summary>
    /// Tab order in the filter bar; the first entry, AllCategory, matches the initial value of
    /// _category.
    /// </summary>
    private static readonly string[] Categories =
    [
        AllCategory,
        FinanceCategory,
        InventoryCategory,
        TaxCategory,
        OperationsCategory
    ];

    /// <summary>
    /// Cards visible under the current permission, category and search, as a new list built on
    /// every read. TotalPages, the item labels, PagedReports, the Filtered tile and the list header
    /// each read it separately during one render, and they agree because no state changes
    /// mid-render.
    /// </summary>
    private List<ReportCard> FilteredReports
    {
        get
        {
            // Starts from the permission-filtered list, so neither search nor tabs can surface a
            // card that CanReport rejected.
            var reports = AccessibleReportCatalog.AsEnumerable();
            // Category filter is an exact, case-sensitive match against the selected tab value.
            if (_category != AllCategory)
                reports = reports.Where(report => report.Category == _category);
            // Search is a case-insensitive substring test over title, description and category
            // only; Url, Badge and Tone are not searched. For example, with every card visible,
            // "ledger" matches Stock Ledger and Credit Ledger by title and Operating Expenses by
            // its description, giving three results.
            if (!string.IsNullOrWhiteSpace(_search))
                reports = reports.Where(report =>
                    report.Title.Contains(_search, StringComparison.OrdinalIgnoreCase)
                    || report.Description.Contains(_search, StringComparison.OrdinalIgnoreCase)
                    || report.Category.Contains(_search, StringComparison.OrdinalIgnoreCase));
            // Materialised so Count, and the Skip/Take in PagedReports, work on a fixed list
            // rather than re-running the predicates per enumeration.
            return reports.ToList();
        }
    }

    /// <summary>
    /// Loads the user once per component instance. If the call does not complete immediately,
    /// Blazor renders once before the await finishes and again afterwards, so the page first shows
    /// an empty catalog and then fills in.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _user = await AuthService.GetCurrentUserAsync();
    }

    /// <summary>
    /// Permission-filtered catalog before category and search. FilteredReports and the tiles both
    /// use it, and it is rebuilt on every access.
    /// </summary>
    private List<ReportCard> AccessibleReportCatalog => ReportCatalog
        .Where(report => CanReport(report.Permission))
        .ToList();

    /// <summary>
    /// Grants a report only when a user is loaded and one of these holds: the user type is
    /// SuperAdmin, the role is OWNER, the permission list holds "*", it holds the broad
    /// "reports.view", it holds the report's own code, or the report needs "reports.tax.view" and
    /// the user holds "gst.reports.view". Checks against the user's values ignore case. Because
    /// "reports.view" passes every check, its holders also see Shift Reports. A user with only
    /// "reports.inventory.view" sees the four Inventory cards.
    /// </summary>
    private bool CanReport(string permission)
        => _user is not null
            && (_user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
                || _user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
                || _user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
                || _user.PermissionCodes.Contains("reports.view", StringComparer.OrdinalIgnoreCase)
                || _user.PermissionCodes.Contains(permission, StringComparer.OrdinalIgnoreCase)
                || (permission == "reports.tax.view" && _user.PermissionCodes.Contains("gst.reports.view", StringComparer.OrdinalIgnoreCase)));

    /// <summary>
    /// Current page slice: skips _page * _pageSize cards, then takes up to _pageSize. On page index
    /// 2 with 6 per page and 13 results, it skips 12 and yields only the thirteenth card.
    /// </summary>
    private IEnumerable<ReportCard> PagedReports => FilteredReports
        .Skip(_page * _pageSize)
        .Take(_pageSize);

    /// <summary>
    /// Page count, floored at 1 so the header reads "Page 1 of 1" when nothing matches. 13 results
    /// at 6 per page give ceil(13/6) = 3, and 12 results give exactly 2. The double cast stops
    /// integer division from truncating before Ceiling runs.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling((double)FilteredReports.Count / _pageSize));
    /// <summary>
    /// One-based position of the first card shown, or 0 for an empty list so the pager reads "0 - 0
    /// of 0". Page index 1 at 6 per page gives 7.
    /// </summary>
    private int FirstItemLabel => FilteredReports.Count == 0 ? 0 : (_page * _pageSize) + 1;
    /// <summary>
    /// One-based position of the last card shown, clamped to the result count. Page index 2 at 6
    /// per page with 13 results gives min(13, 18) = 13, so the pager reads "13 - 13 of 13".
    /// </summary>
    private int LastItemLabel => Math.Min(FilteredReports.Count, (_page + 1) * _pageSize);

    /// <summary>
    /// Tab click handler. The page reset avoids landing past the end of a shorter list. For
    /// example, staying on the third page of All after switching to Tax, which has a single card,
    /// would otherwise show an empty grid.
    /// </summary>
    private void SelectCategory(string category)
    {
        _category = category;
        _page = 0;
    }

    /// <summary>
    /// Search handler, called on each keystroke because the text field is Immediate. The page reset
    /// matters for the same reason as in SelectCategory: narrowing 13 results to 3 while on page
    /// index 2 would otherwise skip all of them.
    /// </summary>
    private void OnSearchChanged(string value)
    {
        _search = value;
        _page = 0;
    }

    /// <summary>
    /// Gives the selected tab the "active" class, which PageStyles fills with the accent colour;
    /// every other tab gets an empty class value.
    /// </summary>
    private string CategoryClass(string category) => _category == category ? "active" : string.Empty;
    /// <summary>
    /// Clamped at 0; the Previous button is also disabled on the first page.
    /// </summary>
    private void PreviousPage() => _page = Math.Max(0, _page - 1);
    /// <summary>
    /// Clamped to the last page index. TotalPages is at least 1, so the bound is never negative,
    /// and an empty result keeps _page at 0.
    /// </summary>
    private void NextPage() => _page = Math.Min(TotalPages - 1, _page + 1);

    /// <summary>
    /// Applies a new page size from the Rows select. The option values arrive as strings, so the
    /// raw event value is parsed; a null or non-numeric value leaves both the size and the page
    /// unchanged. A successful change returns to the first page, because the old index was counted
    /// in the old page size.
    /// </summary>
    private void OnPageSizeChanged(ChangeEventArgs args)
    {
        if (int.TryParse(args.Value?.ToString(), out var pageSize))
        {
            _pageSize = pageSize;
            _page = 0;
        }
    }

    /// <summary>
    /// Builds the page tree directly. Sequence numbers are literals tied to each call site so the
    /// renderer can diff successive renders; they stay fixed rather than being computed, which is
    /// why the loop bodies reuse the same numbers on each pass. On screen the order is banner, the
    /// optional featured link, filters, tiles and then the paged list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reports-center");
        // AddMarkupContent inserts its HTML without encoding, and here it receives only constant
        // strings. Catalog text and the search term go through AddContent instead, which encodes
        // them.
        builder.AddMarkupContent(2, CommandMarkup);
        // The featured card links to the sales report, so it is gated on the same permission as
        // the Sales Reports catalog entry.
        if (CanReport("reports.sales.view"))
            builder.AddMarkupContent(3, FeaturedMarkup);
        RenderFilters(builder);
        RenderKpis(builder);
        RenderReportList(builder);
        builder.CloseElement();
        // Added after the outer div closes, so the style element is a sibling of the page
        // container and is emitted on every render.
        builder.AddMarkupContent(4, PageStyles);
    }

    /// <summary>
    /// Search box and category tabs share one section, laid out as a two-column grid by
    /// .reports-filters.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "reports-filters");

        // Bound one way through Value plus ValueChanged. The callback updates _search and resets
        // paging, and because the EventCallback is created with this component as receiver, the
        // component re-renders after each change.
        builder.OpenComponent<MudTextField<string>>(12);
        builder.AddAttribute(13, "Placeholder", "Search reports");
        builder.AddAttribute(14, "Variant", Variant.Outlined);
        builder.AddAttribute(15, "Margin", Margin.Dense);
        // Immediate makes the field push its value on each input instead of on blur, so the
        // results narrow as the user types.
        builder.AddAttribute(16, "Immediate", true);
        builder.AddAttribute(17, "Adornment", Adornment.Start);
        builder.AddAttribute(18, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddAttribute(19, "Value", _search);
        builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        builder.CloseComponent();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "reports-category-tabs");
        // One button per entry in Categories order. The lambda captures the foreach variable,
        // which C# scopes freshly per iteration, so each button selects its own category.
        foreach (var category in Categories)
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", CategoryClass(category));
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCategory(category)));
            builder.AddContent(27, category);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Four summary tiles. Available, Financial and Inventory count the permission-filtered catalog
    /// regardless of search or tab, while Filtered counts the current FilteredReports result.
    /// Financial counts only Finance-category cards, so the Tax-category GST card is not in it.
    /// </summary>
    private void RenderKpis(RenderTreeBuilder builder)
    {
        // Read once into a local so the three catalog-based counts share a single permission pass.
        var accessible = AccessibleReportCatalog;

        builder.OpenElement(30, "section");
        builder.AddAttribute(31, "class", "reports-kpis");
        RenderKpi(builder, "dashboard", "Available", accessible.Count, "authorised workspaces");
        RenderKpi(builder, "account_balance", "Financial", accessible.Count(report => report.Category == FinanceCategory), "P&L, GST, settlement");
        RenderKpi(builder, "inventory_2", "Inventory", accessible.Count(report => report.Category == InventoryCategory), "stock and purchase planning");
        // The note follows the selected tab, for example "All view" or "Inventory view".
        RenderKpi(builder, "filter_alt", "Filtered", FilteredReports.Count, $"{_category} view");
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one tile: the icon name as text inside a material-icons span, then label, value and
    /// note. It is static because it reads only its arguments. The four calls reuse sequence
    /// numbers 40 to 50 for sibling tiles from the same code position.
    /// </summary>
    private static void RenderKpi(RenderTreeBuilder builder, string icon, string label, int value, string note)
    {
        builder.OpenElement(40, "div");

        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "material-icons");
        builder.AddContent(43, icon);
        builder.CloseElement();

        builder.OpenElement(44, "section");
        builder.OpenElement(45, "small");
        builder.AddContent(46, label);
        builder.CloseElement();
        builder.OpenElement(47, "strong");
        builder.AddContent(48, value);
        builder.CloseElement();
        builder.OpenElement(49, "em");
        builder.AddContent(50, note);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Card list with a header, the grid, an empty-state message and the pager. The filtered count
    /// is read once here and passed to RenderPager, so the pager total and the empty-state check
    /// use the same number.
    /// </summary>
    private void RenderReportList(RenderTreeBuilder builder)
    {
        var filteredCount = FilteredReports.Count;

        builder.OpenElement(60, "section");
        builder.AddAttribute(61, "class", "reports-list-shell");

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "reports-list-head");
        builder.OpenElement(64, "div");
        builder.AddMarkupContent(65, "<span>Report list</span>");
        builder.OpenElement(66, "h2");
        // Header names the selected category, for example "All reports" or "Finance reports".
        builder.AddContent(67, $"{_category} reports");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(68, "small");
        // Shown one-based, while _page is zero-based.
        builder.AddContent(69, $"Page {_page + 1} of {TotalPages}");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "reports-grid");
        // The grid div is emitted even when it has no cards, so the empty-state block below it
        // sits in the same layout.
        foreach (var report in PagedReports)
            RenderReportCard(builder, report);
        builder.CloseElement();

        // The empty-state block shows only when no card survives the filters, which includes any
        // render before the user has loaded.
        if (filteredCount == 0)
            builder.AddMarkupContent(72, EmptyMarkup);

        RenderPager(builder, filteredCount);

        builder.CloseElement();
    }

    /// <summary>
    /// Each card is a plain link to its report URL, so navigation happens by href rather than
    /// through a click handler. It is static because it reads nothing but its arguments.
    /// </summary>
    private static void RenderReportCard(RenderTreeBuilder builder, ReportCard report)
    {
        builder.OpenElement(80, "a");
        builder.AddAttribute(81, "href", report.Url);
        // Tone is appended to the class list. PageStyles keys the left accent bar and icon colours
        // off the finance, stock and audit classes, and a Tone with no matching rule keeps the
        // default teal accent.
        builder.AddAttribute(82, "class", "report-card " + report.Tone);

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "report-card-top");
        builder.OpenElement(85, "span");
        builder.AddAttribute(86, "class", "material-icons");
        builder.AddContent(87, report.Icon);
        builder.CloseElement();
        builder.OpenElement(88, "small");
        builder.AddContent(89, report.Category);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(90, "strong");
        builder.AddContent(91, report.Title);
        builder.CloseElement();

        builder.OpenElement(92, "p");
        builder.AddContent(93, report.Description);
        builder.CloseElement();

        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "report-card-bottom");
        builder.OpenElement(96, "em");
        builder.AddContent(97, report.Badge);
        builder.CloseElement();
        // Trailing arrow icon is fixed markup, identical on every card.
        builder.AddMarkupContent(98, "<span class=\"material-icons\">arrow_forward</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Pager row: the Previous button, a centre block with the position label and Rows select, then
    /// the Next button.
    /// </summary>
    private void RenderPager(RenderTreeBuilder builder, int filteredCount)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "reports-pager");

        builder.OpenElement(102, "button");
        builder.AddAttribute(103, "type", "button");
        // Blazor omits a boolean attribute whose value is false, so disabled is present only on
        // the first page.
        builder.AddAttribute(104, "disabled", _page == 0);
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
        builder.AddMarkupContent(106, "<span class=\"material-icons\">chevron_left</span> Previous");
        builder.CloseElement();

        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "reports-pager-center");
        builder.OpenElement(109, "span");
        // Reads, for example, "7 - 12 of 13" on the second page at 6 per page.
        builder.AddContent(110, $"{FirstItemLabel} - {LastItemLabel} of {filteredCount}");
        builder.CloseElement();

        builder.OpenElement(111, "label");
        builder.AddMarkupContent(112, "<span>Rows</span>");
        builder.OpenElement(113, "select");
        // Setting value on the select selects the option whose value string equals the current
        // page size.
        builder.AddAttribute(114, "value", _pageSize);
        builder.AddAttribute(115, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChanged));
        // Offered page sizes; with the three-column grid each one fills complete rows.
        foreach (var size in new[] { 3, 6, 9, 12 })
        {
            builder.OpenElement(116, "option");
            builder.AddAttribute(117, "value", size.ToString());
            builder.AddContent(118, $"{size} / page");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(119, "button");
        builder.AddAttribute(120, "type", "button");
        // Disabled on the last page. For an empty list TotalPages is 1 and _page is 0, so both
        // buttons are disabled.
        builder.AddAttribute(121, "disabled", _page >= TotalPages - 1);
        builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
        builder.AddMarkupContent(123, "Next <span class=\"material-icons\">chevron_right</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Static banner HTML inserted raw by BuildRenderTree; it holds no data and does not change
    /// with filters or permissions.
    /// </summary>
    private const string CommandMarkup = """
        <section class="reports-command">
            <div>
                <span>Command center</span>
                <h1>Reports</h1>
                <p>One place for sales, profit, GST, inventory, purchasing, stock movement, and audit-ready business reports.</p>
                <div class="reports-command-tags">
                    <small><span class="material-icons">verified</span> CA-ready exports</small>
                    <small><span class="material-icons">query_stats</span> Live operations</small>
                    <small><span class="material-icons">fact_check</span> Audit trail</small>
                </div>
            </div>
        </section>
        """;

    /// <summary>
    /// Featured link to the sales report, rendered only when CanReport allows "reports.sales.view".
    /// </summary>
    private const string FeaturedMarkup = """
        <a href="/reports/sales" class="reports-featured-card">
            <span class="material-icons featured-icon">analytics</span>
            <div>
                <small>Main report</small>
                <strong>Sales and inventory performance</strong>
                <p>Open live sales with payment settlement, GST, discounts, coupons, returns, and most sellable items.</p>
            </div>
            <em>
                Open report
                <span class="material-icons">arrow_forward</span>
            </em>
        </a>
        """;

    /// <summary>
    /// Rendered under the card grid only when FilteredReports is empty.
    /// </summary>
    private const string EmptyMarkup = """
        <div class="reports-empty">
            <span class="material-icons">manage_search</span>
            <strong>No reports found</strong>
            <small>Try a different search or category.</small>
        </div>
        """;

    /// <summary>
    /// CSS for the page's own class names, emitted as a style element on every render. The
    /// dark-theme rules apply only when both html and body carry the pos-dark-theme class. At
    /// 1100px and below, the tile and card grids use two columns and the filter bar stacks. At
    /// 720px and below they use one column, and the banner, featured card, list header and pager
    /// stack vertically.
    /// </summary>
    private const string PageStyles = """
        <style>
            .reports-center {
                max-width: 1520px;
                margin: 0 auto;
                padding: 14px;
                display: flex;
                flex-direction: column;
                gap: 12px;
            }

            .reports-command,
            .reports-featured-card,
            .reports-filters,
            .reports-kpis div,
            .reports-list-shell {
                border: 1px solid #d8e3dc;
                border-radius: 18px;
                background: #fff;
                box-shadow: 0 16px 36px rgba(15, 23, 42, .08);
            }

            .reports-command {
                position: relative;
                overflow: hidden;
                padding: 24px;
                color: #fff;
                background:
                    radial-gradient(circle at 92% 20%, rgba(255, 255, 255, .18), transparent 28%),
                    linear-gradient(135deg, #071d33 0%, #0f766e 100%);
            }

            .reports-command::after {
                content: "";
                position: absolute;
                right: 28px;
                bottom: -58px;
                width: 210px;
                height: 210px;
                border-radius: 999px;
                background: rgba(255, 255, 255, .09);
                pointer-events: none;
            }

            .reports-command span,
            .reports-kpis section small,
            .reports-list-head span,
            .report-card small,
            .report-card em {
                font-size: 11px;
                font-weight: 950;
                text-transform: uppercase;
            }

            .reports-command > div > span {
                color: #bbf7d0;
            }

            .reports-command h1 {
                margin: 4px 0;
                font-size: 34px;
                font-weight: 950;
            }

            .reports-command p {
                margin: 0;
                max-width: 780px;
                color: #e7fff4;
                font-weight: 750;
            }

            .reports-command-tags {
                display: flex;
                flex-wrap: wrap;
                gap: 8px;
                margin-top: 14px;
            }

            .reports-command-tags small {
                min-height: 31px;
                display: inline-flex;
                align-items: center;
                gap: 6px;
                padding: 0 10px;
                border: 1px solid rgba(255, 255, 255, .22);
                border-radius: 999px;
                color: #e7fff4;
                background: rgba(255, 255, 255, .1);
                font-weight: 900;
            }

            .reports-command-tags .material-icons {
                font-size: 17px;
            }

            .reports-featured-card {
                position: relative;
                overflow: hidden;
                display: grid;
                grid-template-columns: 64px minmax(0, 1fr) auto;
                align-items: center;
                gap: 16px;
                padding: 18px 20px;
                color: #0f172a;
                background:
                    radial-gradient(circle at 3% 20%, rgba(15, 118, 110, .16), transparent 24%),
                    radial-gradient(circle at 88% 35%, rgba(15, 118, 110, .08), transparent 26%),
                    linear-gradient(135deg, rgba(240, 253, 250, .98), rgba(255, 255, 255, .98) 70%),
                    #fff;
                text-decoration: none;
                transition: transform .14s ease, box-shadow .14s ease, border-color .14s ease;
            }

            .reports-featured-card::before {
                content: "";
                position: absolute;
                inset: 0 auto 0 0;
                width: 5px;
                background: linear-gradient(180deg, #0f766e, #14532d);
            }

            .reports-featured-card:hover {
                transform: translateY(-2px);
                border-color: #0f766e;
                box-shadow: 0 18px 38px rgba(15, 118, 110, .14);
            }

            .reports-featured-card .featured-icon {
                width: 58px;
                height: 58px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                border-radius: 18px;
                color: #fff;
                background: linear-gradient(135deg, #0b3f22, #0f766e);
                box-shadow: 0 12px 26px rgba(15, 118, 110, .22);
                font-size: 28px;
            }

            .reports-featured-card small,
            .reports-featured-card em {
                color: #0f766e;
                font-size: 11px;
                font-weight: 950;
                text-transform: uppercase;
                font-style: normal;
            }

            .reports-featured-card strong {
                display: block;
                margin: 3px 0;
                font-size: 24px;
                font-weight: 950;
            }

            .reports-featured-card p {
                margin: 0;
                color: #64748b;
                font-weight: 750;
            }

            .reports-featured-card em {
                min-height: 46px;
                display: inline-flex;
                align-items: center;
                gap: 6px;
                justify-content: center;
                padding: 0 18px;
                border: 1px solid #0f766e;
                border-radius: 999px;
                color: #fff;
                background: linear-gradient(135deg, #0b5f45, #0f766e);
                box-shadow: 0 12px 24px rgba(15, 118, 110, .18);
                white-space: nowrap;
            }

            .reports-filters {
                display: grid;
                grid-template-columns: minmax(260px, 420px) 1fr;
                gap: 12px;
                align-items: center;
                padding: 14px 16px;
                background:
                    radial-gradient(circle at 2% 50%, rgba(15, 118, 110, .08), transparent 18%),
                    linear-gradient(135deg, rgba(255, 255, 255, .98), rgba(248, 250, 252, .96));
            }

            .reports-category-tabs {
                display: flex;
                gap: 8px;
                flex-wrap: wrap;
                justify-content: flex-end;
            }

            .reports-category-tabs button,
            .reports-pager button {
                min-height: 38px;
                padding: 0 14px;
                border: 1px solid #cbd5e1;
                border-radius: 999px;
                color: #334155;
                background: #fff;
                font-weight: 950;
                cursor: pointer;
                transition: border-color .14s ease, background .14s ease, color .14s ease, transform .14s ease;
            }

            .reports-category-tabs button:hover,
            .reports-pager button:not(:disabled):hover {
                transform: translateY(-1px);
                border-color: #0f766e;
                color: #0f766e;
            }

            .reports-category-tabs button.active,
            .reports-pager button:not(:disabled) {
                border-color: #0f766e;
                color: #0f766e;
            }

            .reports-category-tabs button.active {
                color: #fff;
                background: #0f766e;
            }

            .reports-kpis {
                display: grid;
                grid-template-columns: repeat(4, minmax(0, 1fr));
                gap: 10px;
            }

            .reports-kpis div {
                display: grid;
                grid-template-columns: 42px minmax(0, 1fr);
                align-items: center;
                gap: 12px;
                min-height: 104px;
                padding: 16px;
                background:
                    radial-gradient(circle at 0% 50%, rgba(15, 118, 110, .08), transparent 28%),
                    linear-gradient(135deg, #ffffff, #f8fffc);
                transition: transform .14s ease, box-shadow .14s ease, border-color .14s ease;
            }

            .reports-kpis div:hover {
                transform: translateY(-2px);
                border-color: #0f766e;
                box-shadow: 0 18px 34px rgba(15, 118, 110, .1);
            }

            .reports-kpis div > .material-icons {
                width: 42px;
                height: 42px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                border-radius: 14px;
                color: #0f766e;
                background: #e6f8f2;
                font-size: 22px;
                line-height: 1;
                text-transform: none;
                overflow: visible;
            }

            .reports-kpis strong {
                display: block;
                margin: 2px 0;
                color: #0f172a;
                font-size: 24px;
                font-weight: 950;
            }

            .reports-kpis section {
                min-width: 0;
            }

            .reports-kpis em {
                display: block;
                color: #64748b;
                font-size: 11px;
                font-style: normal;
                font-weight: 900;
                text-transform: uppercase;
            }

            .reports-list-shell {
                overflow: hidden;
                padding: 0;
            }

            .reports-list-head {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
                padding: 16px;
                border-bottom: 1px solid #e2e8f0;
                background:
                    linear-gradient(135deg, rgba(240, 253, 250, .72), rgba(255, 255, 255, .98));
            }

            .reports-list-head h2 {
                margin: 2px 0 0;
                font-size: 23px;
                font-weight: 950;
            }

            .reports-list-head small {
                color: #64748b;
                font-weight: 850;
            }

            .reports-grid {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 12px;
                padding: 16px;
            }

            .report-card {
                position: relative;
                min-height: 184px;
                display: flex;
                flex-direction: column;
                gap: 8px;
                padding: 16px;
                border: 1px solid #d8e3dc;
                border-radius: 16px;
                color: #0f172a;
                background:
                    linear-gradient(180deg, #ffffff 0%, #fbfefd 100%);
                text-decoration: none;
                transition: transform .14s ease, box-shadow .14s ease, border-color .14s ease;
            }

            .report-card::before {
                content: "";
                position: absolute;
                inset: 0 auto 0 0;
                width: 4px;
                border-radius: 16px 0 0 16px;
                background: #0f766e;
                opacity: .75;
            }

            .report-card:hover {
                transform: translateY(-2px);
                border-color: #0f766e;
                box-shadow: 0 18px 38px rgba(15, 118, 110, .12);
            }

            .report-card-top {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 10px;
            }

            .report-card-top > .material-icons {
                width: 44px;
                height: 44px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                border-radius: 14px;
                color: #0f766e;
                background: #ecfdf5;
            }

            .report-card.finance::before {
                background: #2563eb;
            }

            .report-card.stock::before {
                background: #9333ea;
            }

            .report-card.audit::before {
                background: #b45309;
            }

            .report-card.finance .report-card-top > .material-icons {
                color: #2563eb;
                background: #eff6ff;
            }

            .report-card.stock .report-card-top > .material-icons {
                color: #9333ea;
                background: #faf5ff;
            }

            .report-card.audit .report-card-top > .material-icons {
                color: #b45309;
                background: #fffbeb;
            }

            .report-card strong {
                font-size: 19px;
                font-weight: 950;
            }

            .report-card p {
                margin: 0;
                color: #64748b;
                font-weight: 750;
                line-height: 1.35;
            }

            .report-card-bottom {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 10px;
                margin-top: auto;
            }

            .report-card-bottom em {
                color: #0f766e;
                font-style: normal;
            }

            .report-card-bottom .material-icons {
                width: 32px;
                height: 32px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                border: 1px solid #d8e3dc;
                border-radius: 999px;
                color: #0f766e;
                background: #fff;
                font-size: 18px;
            }

            .reports-empty {
                min-height: 220px;
                display: grid;
                place-items: center;
                align-content: center;
                gap: 6px;
                color: #64748b;
                text-align: center;
                font-weight: 850;
            }

            .reports-empty .material-icons {
                color: #0f766e;
            }

            .reports-pager {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
                margin-top: 14px;
                padding: 12px 16px 16px;
                border-top: 1px solid #e2e8f0;
                color: #64748b;
                font-weight: 850;
            }

            .reports-pager button {
                display: inline-flex;
                align-items: center;
                gap: 4px;
            }

            .reports-pager button:disabled {
                opacity: .45;
                cursor: default;
            }

            .reports-pager-center {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                gap: 14px;
                flex-wrap: wrap;
            }

            .reports-pager-center label {
                display: inline-flex;
                align-items: center;
                gap: 8px;
                color: #64748b;
                font-size: 12px;
                font-weight: 950;
                text-transform: uppercase;
            }

            .reports-pager-center select {
                min-height: 38px;
                min-width: 112px;
                padding: 0 34px 0 12px;
                border: 1px solid #cbd5e1;
                border-radius: 999px;
                color: #0f172a;
                background: #fff;
                font-weight: 950;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-center {
                color: #f8fafc;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-command {
                border-color: rgba(45, 212, 191, .38);
                background:
                    radial-gradient(circle at 92% 20%, rgba(255, 255, 255, .12), transparent 28%),
                    linear-gradient(135deg, rgba(6, 22, 39, .98), rgba(13, 116, 105, .94));
                box-shadow: 0 18px 38px rgba(0, 0, 0, .28);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-featured-card,
            html.pos-dark-theme body.pos-dark-theme .reports-filters,
            html.pos-dark-theme body.pos-dark-theme .reports-kpis div,
            html.pos-dark-theme body.pos-dark-theme .reports-list-shell {
                border-color: rgba(51, 65, 85, .95);
                background: #111827;
                box-shadow: 0 18px 36px rgba(0, 0, 0, .24);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-featured-card {
                color: #ffffff;
                background:
                    radial-gradient(circle at 3% 20%, rgba(20, 184, 166, .18), transparent 24%),
                    radial-gradient(circle at 88% 35%, rgba(20, 184, 166, .10), transparent 26%),
                    linear-gradient(135deg, rgba(19, 78, 74, .78), rgba(15, 23, 42, .98) 70%);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-featured-card p,
            html.pos-dark-theme body.pos-dark-theme .reports-kpis em,
            html.pos-dark-theme body.pos-dark-theme .report-card p,
            html.pos-dark-theme body.pos-dark-theme .reports-list-head small {
                color: #cbd5e1;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-featured-card small,
            html.pos-dark-theme body.pos-dark-theme .reports-list-head span,
            html.pos-dark-theme body.pos-dark-theme .report-card em,
            html.pos-dark-theme body.pos-dark-theme .reports-kpis section small {
                color: #a7f3d0;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-filters,
            html.pos-dark-theme body.pos-dark-theme .reports-list-head,
            html.pos-dark-theme body.pos-dark-theme .reports-pager {
                border-color: rgba(51, 65, 85, .95);
                background: linear-gradient(180deg, rgba(17, 24, 39, .98), rgba(15, 23, 42, .98));
            }

            html.pos-dark-theme body.pos-dark-theme .reports-filters .mud-input,
            html.pos-dark-theme body.pos-dark-theme .reports-filters .mud-input-slot {
                color: #f8fafc;
                background: #0f172a;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-filters .mud-input-outlined-border {
                border-color: rgba(148, 163, 184, .36);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-filters .mud-input-adornment,
            html.pos-dark-theme body.pos-dark-theme .reports-filters .mud-input::placeholder {
                color: #94a3b8;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-category-tabs button,
            html.pos-dark-theme body.pos-dark-theme .reports-pager button,
            html.pos-dark-theme body.pos-dark-theme .reports-pager-center select {
                border-color: rgba(148, 163, 184, .42);
                color: #f8fafc;
                background-color: #0f172a;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-category-tabs button:hover,
            html.pos-dark-theme body.pos-dark-theme .reports-pager button:not(:disabled):hover {
                border-color: rgba(45, 212, 191, .65);
                color: #ccfbf1;
                background: rgba(20, 184, 166, .16);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-category-tabs button.active {
                border-color: rgba(45, 212, 191, .76);
                color: #ffffff;
                background: linear-gradient(135deg, #047857, #0f766e);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-kpis div {
                background: linear-gradient(145deg, rgba(19, 78, 74, .72), rgba(15, 23, 42, .98) 70%);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-kpis div > .material-icons,
            html.pos-dark-theme body.pos-dark-theme .report-card-top > .material-icons,
            html.pos-dark-theme body.pos-dark-theme .report-card-bottom .material-icons {
                color: #22c55e;
                background: rgba(34, 197, 94, .16);
                border: 1px solid rgba(34, 197, 94, .35);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-kpis strong,
            html.pos-dark-theme body.pos-dark-theme .reports-list-head h2,
            html.pos-dark-theme body.pos-dark-theme .report-card strong,
            html.pos-dark-theme body.pos-dark-theme .reports-empty strong {
                color: #ffffff;
            }

            html.pos-dark-theme body.pos-dark-theme .report-card {
                border-color: rgba(51, 65, 85, .95);
                color: #ffffff;
                background: linear-gradient(180deg, #111827 0%, #0f172a 100%);
                box-shadow: 0 14px 30px rgba(0, 0, 0, .22);
            }

            html.pos-dark-theme body.pos-dark-theme .report-card.finance .report-card-top > .material-icons {
                color: #93c5fd;
                background: rgba(37, 99, 235, .18);
                border-color: rgba(147, 197, 253, .34);
            }

            html.pos-dark-theme body.pos-dark-theme .report-card.stock .report-card-top > .material-icons {
                color: #d8b4fe;
                background: rgba(147, 51, 234, .18);
                border-color: rgba(216, 180, 254, .34);
            }

            html.pos-dark-theme body.pos-dark-theme .report-card.audit .report-card-top > .material-icons {
                color: #fcd34d;
                background: rgba(180, 83, 9, .20);
                border-color: rgba(252, 211, 77, .34);
            }

            html.pos-dark-theme body.pos-dark-theme .reports-empty,
            html.pos-dark-theme body.pos-dark-theme .reports-pager,
            html.pos-dark-theme body.pos-dark-theme .reports-pager-center label {
                color: #cbd5e1;
            }

            html.pos-dark-theme body.pos-dark-theme .reports-empty .material-icons {
                color: #22c55e;
            }

            @media (max-width: 1100px) {
                .reports-grid,
                .reports-kpis {
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                }

                .reports-filters {
                    grid-template-columns: 1fr;
                }

                .reports-category-tabs {
                    justify-content: flex-start;
                }
            }

            @media (max-width: 720px) {
                .reports-center {
                    padding: 8px;
                }

                .reports-command,
                .reports-featured-card,
                .reports-list-head,
                .reports-pager {
                    display: flex;
                    flex-direction: column;
                    align-items: stretch;
                }

                .reports-grid,
                .reports-kpis {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """;

    /// <summary>
    /// One catalog entry. Category must equal a category constant to be filterable by tab. Tone
    /// selects the card's accent class, Badge is the short caption at the card foot and is not
    /// searched, and Permission is the code passed to CanReport.
    /// </summary>
    private sealed record ReportCard(
        string Title,
        string Category,
        string Url,
        string Icon,
        string Description,
        string Badge,
        string Tone,
        string Permission);

}
