/*
 * Builds the GST tax reports page by hand with RenderTreeBuilder. The page has a hero banner and a
 * date filter with action buttons. Below that it shows either a notice card, or KPI stats plus one
 * of four tab workspaces, and it ends with an inline stylesheet. Figures and row lists come from
 * members of the partial class, such as OutputTax, SalesInvoices, Gstr2bMatches and
 * ComplianceIssues, and this method only reads them. The only state written here through lambdas
 * is _fromDate, _toDate and _activeTab; loading, exports and the 2B import are handed to handler
 * methods. Local functions at the end wrap MudBlazor pickers, buttons and paged tables and build
 * cell fragments, so every stat card and table is emitted the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// Emits the whole page on every render and caches nothing between passes. Permissions,
    /// GstEnabled, _isLoading and _activeTab are re-evaluated each time the component re-renders,
    /// for example after a tab click or a date change handled through an EventCallback whose
    /// receiver is this component.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer wrapper, closed near the end of the method just before the stylesheet. Every
        // section below is its child, while the style block is emitted as its sibling.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tax-report-page");

        // Hero banner: fixed heading markup, plus the tax profile label only while GST is enabled.
        // The two CloseElement calls after the conditional close the inner div and then the
        // section, so the small element stays inside the div.
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "tax-report-hero");
        builder.OpenElement(4, "div");
        builder.AddMarkupContent(5, "<span>Tax Command Center</span>\n            <h1>GST reports</h1>\n            <p>Clean filing summaries, purchase ITC reconciliation, compliance checks, and audit-ready registers.</p>");
        if (GstEnabled)
        {
            builder.OpenElement(6, "small");
            builder.AddContent(7, TaxProfileLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Always emitted, whatever the permissions or GST state. The current _errorMessage is
        // passed as Message on each render, and how a null or empty message looks is up to
        // ApiUnavailableAlert.
        builder.OpenComponent<ApiUnavailableAlert>(8);
        builder.AddComponentParameter(9, "Message", _errorMessage);
        builder.CloseComponent();

        // Filter card with two children, the date fields and the action buttons. The stylesheet
        // lays them out in a two-column grid that collapses to one column below 1100px.
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "tax-filter-card");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tax-date-fields");
        // The lambdas only store the picked date in _fromDate or _toDate. Nothing is fetched until
        // APPLY runs LoadAsync, so the figures on screen keep describing the previous range until
        // then.
        AddDatePicker(builder, 14, "From", _fromDate, value => _fromDate = value);
        AddDatePicker(builder, 15, "To", _toDate, value => _toDate = value);
        builder.CloseElement();

        // Viewing needs both the role permission and GST enabled for the client. For example,
        // CanViewGstReports true with GstEnabled false still disables APPLY and THIS MONTH.
        var viewDisabled = !CanViewGstReports || !GstEnabled;
        // Exports need the export permission and loaded data. Having the permission while
        // HasReportData is false keeps all three export buttons disabled.
        var exportDisabled = !CanExportGstReports || !HasReportData;
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "tax-action-buttons");
        // Each action button gets inline SVG markup as its start icon, a disabled flag and an
        // async handler. APPLY is the only button given the filled variant; the rest are outlined.
        AddActionButton(builder, 18, Variant.Filled, "<g><path d=\"M0,0h24 M24,24H0\" fill=\"none\"/><path d=\"M4.25,5.61C6.27,8.2,10,13,10,13v6c0,0.55,0.45,1,1,1h2c0.55,0,1-0.45,1-1v-6c0,0,3.72-4.8,5.74-7.39 C20.25,4.95,19.78,4,18.95,4H5.04C4.21,4,3.74,4.95,4.25,5.61z\"/><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g>", viewDisabled, LoadAsync, "APPLY");
        // THIS MONTH shares viewDisabled with APPLY, so it is unavailable whenever reports cannot
        // be viewed.
        AddActionButton(builder, 19, Variant.Outlined, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zM7 10h5v5H7z\"/>", viewDisabled, SetThisMonthAsync, "THIS MONTH");
        // The three export buttons (GSTR-1 JSON, PDF and Excel) all take exportDisabled, so they
        // enable and disable together.
        AddActionButton(builder, 20, Variant.Outlined, "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M4,7v2c0,0.55-0.45,1-1,1H2v4h1c0.55,0,1,0.45,1,1v2c0,1.65,1.35,3,3,3h3v-2H7c-0.55,0-1-0.45-1-1v-2 c0-1.3-0.84-2.42-2-2.83v-0.34C5.16,11.42,6,10.3,6,9V7c0-0.55,0.45-1,1-1h3V4H7C5.35,4,4,5.35,4,7z\"/><path d=\"M21,10c-0.55,0-1-0.45-1-1V7c0-1.65-1.35-3-3-3h-3v2h3c0.55,0,1,0.45,1,1v2c0,1.3,0.84,2.42,2,2.83v0.34 c-1.16,0.41-2,1.52-2,2.83v2c0,0.55-0.45,1-1,1h-3v2h3c1.65,0,3-1.35,3-3v-2c0-0.55,0.45-1,1-1h1v-4H21z\"/></g></g>", exportDisabled, ExportGstr1JsonAsync, "GSTR-1 JSON");
        AddActionButton(builder, 21, Variant.Outlined, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>", exportDisabled, ExportPdfAsync, "PDF");
        AddActionButton(builder, 22, Variant.Outlined, "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 10.02h5V21h-5zM17 21h3c1.1 0 2-.9 2-2v-9h-5v11zm3-18H5c-1.1 0-2 .9-2 2v3h19V5c0-1.1-.9-2-2-2zM3 19c0 1.1.9 2 2 2h3V10H3v9z\"/>", exportDisabled, ExportExcelAsync, "EXCEL");
        // BACK passes a literal false, so it stays clickable even when the user has no GST
        // permission or GST is off.
        AddActionButton(builder, 23, Variant.Outlined, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>", false, GoBackAsync, "BACK");
        builder.CloseElement();
        builder.CloseElement();

        // The loader is added on top of the content below, not instead of it. Notice cards or tabs
        // still render while _isLoading is true, showing whatever data is currently held.
        if (_isLoading)
        {
            builder.OpenComponent<ReportLoader>(24);
            builder.AddComponentParameter(25, "Title", "Loading GST summary");
            builder.AddComponentParameter(26, "Message", "Fetching sales GST, purchase GST, and net tax payable.");
            builder.CloseComponent();
        }

        // Permission is checked before GstEnabled, so a user without view access sees only the
        // restricted notice even when GST is also disabled. The KPI grid and tabs appear only when
        // both checks pass.
        if (!CanViewGstReports)
        {
            AddNoticeCard(builder, 27,
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>",
                "<div><h2>GST reports are restricted</h2>\n                <p>Your role does not include GST report access. Ask an Owner Admin to enable View GST reports for your role.</p></div>");
        }
        else if (!GstEnabled)
        {
            // The two notice cards use different sequence numbers (27 and 28), so the diff treats
            // them as distinct frames when one replaces the other.
            AddNoticeCard(builder, 28,
                "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>",
                "<div><h2>GST is disabled for this client</h2>\n                <p>POS billing, receipts, and invoices will run without GST. Enable GST in client onboarding and add GSTIN when the business becomes GST registered.</p></div>");
        }
        else
        {
            // Six KPI cards built from the partial class's totals. The stylesheet defines five
            // columns above 1100px, so the sixth card, Net GST, starts a second row on wide
            // screens.
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tax-kpi-grid");
            // Amounts go through CurrencyDisplay.Format before being passed as the value, and
            // counts are formatted into the note string. For example, three sales invoices give
            // the note "3 invoice(s)".
            AddStat(builder, 31, "Taxable Sales", CurrencyDisplay.Format(OutputTaxable), $"{SalesInvoices.Count} invoice(s)");
            AddStat(builder, 32, "Output GST", CurrencyDisplay.Format(OutputTax), "from POS billing");
            AddStat(builder, 33, "Credit Notes", CurrencyDisplay.Format(CreditNoteTax), $"{CreditNoteInvoices.Count} return(s)");
            AddStat(builder, 34, "Taxable Purchases", CurrencyDisplay.Format(InputTaxable), $"{_grnDetails.Count} completed GRN(s)");
            AddStat(builder, 35, "Input GST", CurrencyDisplay.Format(InputTax), "from supplier invoices");
            // Math.Abs drops the sign of NetTaxPayable: -250 and 250 both show as the formatted
            // 250. Whether the amount is owed or a credit is therefore shown only by
            // NetPayableLabel and NetPayableClass, which the stylesheet colours through .payable
            // and .credit.
            AddStat(builder, 36, "Net GST", CurrencyDisplay.Format(Math.Abs(NetTaxPayable)), NetPayableLabel, NetPayableClass);
            builder.CloseElement();

            builder.OpenElement(37, "section");
            builder.AddAttribute(38, "class", "tax-workspace-tabs");
            // Tab buttons only assign _activeTab. The click EventCallback targets this component,
            // so the re-render that follows shows the matching workspace section. TaxTabClass
            // supplies each button's class, and the stylesheet highlights a button carrying
            // active.
            AddTabButton(builder, 39, TaxTabClass(SummaryTab), false, () => _activeTab = SummaryTab,
                "<span class=\"material-icons\">dashboard</span>\n            <strong>Summary</strong>\n            <small>Output, input, net GST</small>");
            AddTabButton(builder, 40, TaxTabClass(FilingTab), false, () => _activeTab = FilingTab,
                "<span class=\"material-icons\">receipt_long</span>\n            <strong>Filing</strong>\n            <small>GSTR-1, 2B, 3B, VAT</small>");
            // Only the Reconcile tab can be disabled, when the role lacks CanReconcileGst. The
            // disabled attribute blocks clicks but does not change _activeTab, which is why the
            // Reconcile section checks the permission again.
            AddTabButton(builder, 41, TaxTabClass(ReconcileTab), !CanReconcileGst, () => _activeTab = ReconcileTab,
                "<span class=\"material-icons\">rule</span>\n            <strong>Reconcile</strong>\n            <small>2B match and checks</small>");
            AddTabButton(builder, 42, TaxTabClass(RegistersTab), false, () => _activeTab = RegistersTab,
                "<span class=\"material-icons\">table_view</span>\n            <strong>Registers</strong>\n            <small>HSN, sales, credit, purchase</small>");
            builder.CloseElement();

            // Each workspace is a separate if on _activeTab with its own range of sequence numbers
            // (43-80, 81-114, 115-145, 146-163). Switching tabs removes one block of frames and
            // inserts another.
            if (_activeTab == FilingTab)
            {
                builder.OpenElement(43, "section");
                builder.AddAttribute(44, "class", "tax-return-workspace");
                builder.OpenElement(45, "header");
                // Workspace header with fixed explanatory markup followed by the period label.
                // Both sit inside the header element closed two lines later.
                builder.AddMarkupContent(46, "<div><span>Filing Workspace</span>\n                <h2>GST return summaries</h2>\n                <p>Structured views for accountant review before portal filing. GSTR-2/GSTR-3 are shown as inward-supply and 3B-style summaries used in current practice.</p></div>");
                builder.OpenElement(47, "small");
                builder.AddContent(48, PeriodLabel);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tax-return-tabs");

                builder.OpenElement(51, "article");
                // ReturnTitle builds the icon, title and subtitle markup. The icon argument is a
                // Material Icons ligature name, rendered through the material-icons class.
                builder.AddMarkupContent(52, ReturnTitle("receipt_long", "GSTR-1", "Outward sales"));
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tax-mini-grid");
                // Each GSTR-1 stat shows a row count as the value and that category's summed
                // Taxable as the note. For example, two B2B rows with taxable 1000 and 500 show 2
                // with the formatted 1500. Credit notes instead show their count with
                // CreditNoteTax.
                AddStat(builder, 55, "B2B", Gstr1B2BRows.Count, CurrencyDisplay.Format(Gstr1B2BRows.Sum(x => x.Taxable)));
                AddStat(builder, 56, "B2C Large", Gstr1B2CLRows.Count, CurrencyDisplay.Format(Gstr1B2CLRows.Sum(x => x.Taxable)));
                AddStat(builder, 57, "B2C Small", Gstr1B2CSRows.Count, CurrencyDisplay.Format(Gstr1B2CSRows.Sum(x => x.Taxable)));
                AddStat(builder, 58, "Credit notes", CreditNoteInvoices.Count, CurrencyDisplay.Format(CreditNoteTax));
                AddStat(builder, 59, "Nil / Exempt", Gstr1NilExemptRows.Count, CurrencyDisplay.Format(Gstr1NilExemptRows.Sum(x => x.Taxable)));
                builder.CloseElement();
                // Gstr1Rows fill the outward table at eight rows per page. The header lists five
                // titles and each row template passes five cells; these counts must stay equal for
                // the columns to line up. A missing party GSTIN goes through DisplayOrDash.
                AddTable(builder, 60, Gstr1Rows, 8,
                    Header("Invoice", "Type", "GSTIN", "Taxable", "GST"),
                    row => Cells(
                        Plain(row.DocumentNumber),
                        Plain(row.DocumentType),
                        Plain(DisplayOrDash(row.PartyGstin)),
                        Plain(CurrencyDisplay.Format(row.Taxable)),
                        Bold(CurrencyDisplay.Format(row.Tax))),
                    "<div class=\"tax-empty compact\">No outward supplies found.</div>");
                builder.CloseElement();

                // The inward purchase article and the purchase register further down are both
                // gated on CanViewPurchaseItc. Their sequence numbers (61-69 and 160-163) are
                // skipped entirely when they are hidden.
                if (CanViewPurchaseItc)
                {
                    builder.OpenElement(61, "article");
                    builder.AddMarkupContent(62, ReturnTitle("inventory_2", "GSTR-2A / 2B", "Inward purchases"));
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "tax-mini-grid");
                    // The distinct supplier count compares PartyName with default string equality,
                    // so names that differ only in case or spacing count separately.
                    AddStat(builder, 65, "Suppliers", Gstr2Rows.Select(x => x.PartyName).Distinct().Count(), "matched GRNs");
                    AddStat(builder, 66, "Invoices", Gstr2Rows.Count, CurrencyDisplay.Format(InputTaxable));
                    AddStat(builder, 67, "ITC", CurrencyDisplay.Format(InputTax), "eligible input");
                    // Rows whose PartyGstin is null, empty or whitespace count as unmatched. For
                    // example, three rows where one GSTIN is "  " give 1.
                    AddStat(builder, 68, "Unmatched", Gstr2Rows.Count(x => string.IsNullOrWhiteSpace(x.PartyGstin)), "missing GSTIN");
                    builder.CloseElement();
                    // Same five-column pattern as the GSTR-1 table: supplier, GSTIN (a dash when
                    // blank), invoice, taxable and ITC per row, with five matching header titles.
                    AddTable(builder, 69, Gstr2Rows, 8,
                        Header("Supplier", "GSTIN", "Invoice", "Taxable", "ITC"),
                        row => Cells(
                            Plain(row.PartyName),
                            Plain(DisplayOrDash(row.PartyGstin)),
                            Plain(row.DocumentNumber),
                            Plain(CurrencyDisplay.Format(row.Taxable)),
                            Bold(CurrencyDisplay.Format(row.Tax))),
                        "<div class=\"tax-empty compact\">No inward purchase GST found.</div>");
                    builder.CloseElement();
                }

                // Unlike the GSTR-2 article above, this 3B summary is not gated on
                // CanViewPurchaseItc. It is shown to every user who reaches the Filing tab.
                builder.OpenElement(70, "article");
                builder.AddMarkupContent(71, ReturnTitle("summarize", "GSTR-3B", "Payment summary"));
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "tax-3b-grid");
                // Each 3B card pairs a taxable value with its GST in the note. For example,
                // Outward taxable shows the formatted OutputTaxable, and its note is the formatted
                // OutputTax followed by " GST".
                AddStat(builder, 74, "Outward taxable", CurrencyDisplay.Format(OutputTaxable), $"{CurrencyDisplay.Format(OutputTax)} GST");
                AddStat(builder, 75, "Less returns", CurrencyDisplay.Format(CreditNoteTaxable), $"{CurrencyDisplay.Format(CreditNoteTax)} GST");
                AddStat(builder, 76, "Eligible ITC", CurrencyDisplay.Format(InputTaxable), $"{CurrencyDisplay.Format(InputTax)} GST");
                // Uses the same sign-dropping display as the Net GST KPI card, so NetPayableLabel
                // and NetPayableClass must carry the direction here too.
                AddStat(builder, 77, "Net GST", CurrencyDisplay.Format(Math.Abs(NetTaxPayable)), NetPayableLabel, NetPayableClass);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(78, "article");
                builder.AddMarkupContent(79, ReturnTitle("account_balance", "VAT Report", "Legacy tax summary"));
                // VatRows supply a label, taxable, tax and net per row. The four header titles
                // match the four cells, with the label and net in bold.
                AddTable(builder, 80, VatRows, 8,
                    Header("Description", "Taxable", "Tax", "Net"),
                    row => Cells(
                        Bold(row.Label),
                        Plain(CurrencyDisplay.Format(row.Taxable)),
                        Plain(CurrencyDisplay.Format(row.Tax)),
                        Bold(CurrencyDisplay.Format(row.Net))),
                    "<div class=\"tax-empty compact\">No VAT summary rows found.</div>");
                builder.CloseElement();

                // Closes the tax-return-tabs grid and then the workspace section opened at
                // sequence 43.
                builder.CloseElement();
                builder.CloseElement();
            }

            // The Reconcile workspace holds two cards in a two-column grid: GSTR-2B matching (or
            // an access notice), then compliance checks.
            if (_activeTab == ReconcileTab)
            {
                builder.OpenElement(81, "section");
                builder.AddAttribute(82, "class", "tax-compliance-workspace");
                // The permission is checked again because disabling the tab button does not by
                // itself move _activeTab away from ReconcileTab.
                if (!CanReconcileGst)
                {
                    builder.AddMarkupContent(83, "<article class=\"tax-report-card\"><header><div><span>Access required</span>\n                        <h2>GSTR-2B reconciliation is restricted</h2>\n                        <p>Ask an Owner Admin to enable Reconcile GSTR-2B for your role.</p></div></header></article>");
                }
                else
                {
                    builder.OpenElement(84, "article");
                    builder.AddAttribute(85, "class", "tax-report-card");
                    builder.OpenElement(86, "header");
                    builder.AddMarkupContent(87, "<div><span>GSTR-2B Reconciliation</span>\n                    <h2>Supplier GST matching</h2>\n                    <p>Import GSTR-2B JSON from portal/offline utility and compare supplier invoice GSTIN, invoice number, taxable value, and ITC with completed GRNs.</p></div>");
                    // The file input sits inside a label, and the stylesheet hides the input
                    // through .tax-upload-button input. Clicking the styled label therefore opens
                    // the browser file picker.
                    builder.OpenElement(88, "label");
                    builder.AddAttribute(89, "class", "tax-upload-button");
                    builder.AddMarkupContent(90, "<span class=\"material-icons\">upload_file</span>\n                    Import 2B JSON\n                    ");
                    // ImportGstr2bAsync receives the chosen file through InputFileChangeEventArgs.
                    // This method does no file handling itself.
                    builder.OpenComponent<InputFile>(91);
                    builder.AddComponentParameter(92, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ImportGstr2bAsync));
                    // InputFile passes extra attributes such as accept through to its underlying
                    // input element. The picker is therefore filtered to .json files and the JSON
                    // MIME type, as a browser hint only.
                    builder.AddComponentParameter(93, "accept", ".json,application/json");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "tax-readiness-grid");
                    // Portal docs counts the imported rows and sums their Tax for the note. For
                    // example, two rows with tax 180 and 90 give 2, with the formatted 270
                    // followed by " ITC".
                    AddStat(builder, 96, "Portal docs", _gstr2bRows.Count, $"{CurrencyDisplay.Format(_gstr2bRows.Sum(row => row.Tax))} ITC");
                    // Status counts compare exact, case-sensitive strings. A Gstr2bMatches row
                    // whose Status is anything other than Matched, Difference or Missing is
                    // counted in none of the three cards.
                    AddStat(builder, 97, "Matched", Gstr2bMatches.Count(row => row.Status == "Matched"), "invoice + GST close");
                    AddStat(builder, 98, "Difference", Gstr2bMatches.Count(row => row.Status == "Difference"), "amount mismatch");
                    AddStat(builder, 99, "Missing", Gstr2bMatches.Count(row => row.Status == "Missing"), "not found in GRN");
                    builder.CloseElement();

                    // Six titles and six cells. The last cell is an inline fragment that wraps
                    // Status in a span whose class comes from ReconcileStatusClass; the
                    // tax-status-ok, -missing and -difference styles for such spans are defined in
                    // the stylesheet.
                    AddTable(builder, 100, Gstr2bMatches, 8,
                        Header("Supplier", "GSTIN", "Invoice", "Portal ITC", "GRN ITC", "Status"),
                        row => Cells(
                            Plain(row.SupplierName),
                            Plain(DisplayOrDash(row.SupplierGstin)),
                            Plain(row.InvoiceNumber),
                            Plain(CurrencyDisplay.Format(row.PortalTax)),
                            Plain(CurrencyDisplay.Format(row.GrnTax)),
                            cell =>
                            {
                                // Sequence numbers restart at 0 because this fragment renders into
                                // the MudTd's own child content, not into the outer builder.
                                cell.OpenElement(0, "span");
                                cell.AddAttribute(1, "class", ReconcileStatusClass(row.Status));
                                cell.AddContent(2, row.Status);
                                cell.CloseElement();
                            }),
                        "<div class=\"tax-empty compact\">Import a GSTR-2B JSON file to start reconciliation.</div>");
                    builder.CloseElement();
                }

                // The compliance card renders for anyone on this tab, whatever the result of the
                // 2B permission check above.
                builder.OpenElement(101, "article");
                builder.AddAttribute(102, "class", "tax-report-card");
                builder.OpenElement(103, "header");
                builder.AddMarkupContent(104, "<div><span>Compliance Checks</span>\n                    <h2>GST readiness audit</h2>\n                    <p>Pre-filing issues from invoices, HSN mapping, tax rates, supplier GSTIN, and high-value document readiness.</p></div>");
                // The badge class and text come from ReadinessClass and ReadinessLabel. Styles
                // named tax-readiness-ok and tax-readiness-risk are defined for badges of this
                // kind.
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", ReadinessClass);
                builder.AddContent(107, ReadinessLabel);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "tax-readiness-grid");
                // The total counts every issue, while the next three count only areas named
                // exactly HSN, GSTIN and E-Invoice. The three area counts can therefore add up to
                // less than the total.
                AddStat(builder, 110, "Issues", ComplianceIssues.Count, "needs review");
                AddStat(builder, 111, "HSN gaps", ComplianceIssues.Count(row => row.Area == "HSN"), "item mapping");
                AddStat(builder, 112, "GSTIN gaps", ComplianceIssues.Count(row => row.Area == "GSTIN"), "B2B / supplier");
                AddStat(builder, 113, "E-invoice watch", ComplianceIssues.Count(row => row.Area == "E-Invoice"), "threshold check");
                builder.CloseElement();

                // Four titles and four cells, all plain text: area, document, message and
                // suggested action per issue.
                AddTable(builder, 114, ComplianceIssues, 8,
                    Header("Area", "Document", "Issue", "Action"),
                    row => Cells(
                        Plain(row.Area),
                        Plain(row.Document),
                        Plain(row.Message),
                        Plain(row.Action)),
                    "<div class=\"tax-empty compact\">No GST compliance issues found for this period.</div>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The Summary workspace shows two cards: output versus input bars, and a per-tax
            // ledger.
            if (_activeTab == SummaryTab)
            {
                // Common scale for all three bars, the larger of output and input GST. For
                // example, output 1000 and input 600 give a scale of 1000, passed to TaxBar with
                // each bar's value.
                var barScale = Math.Max(OutputTax, InputTax);

                builder.OpenElement(115, "section");
                builder.AddAttribute(116, "class", "tax-report-grid");

                builder.OpenElement(117, "article");
                builder.AddAttribute(118, "class", "tax-report-card");
                builder.OpenElement(119, "header");
                builder.AddMarkupContent(120, "<div><span>GSTR Summary</span>\n                    <h2>Output vs input</h2></div>");
                // Small spinner in the card header while loading, shown in addition to the
                // page-level ReportLoader above.
                if (_isLoading)
                {
                    builder.OpenComponent<MudProgressCircular>(121);
                    builder.AddComponentParameter(122, "Size", Size.Small);
                    builder.AddComponentParameter(123, "Indeterminate", true);
                    builder.AddComponentParameter(124, "Color", Color.Primary);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "tax-bars");
                builder.AddContent(127, TaxBar("Output GST", OutputTax, barScale, "#0f766e"));
                builder.AddContent(128, TaxBar("Input GST", InputTax, barScale, "#2563eb"));
                // Negative net values are clamped to zero, so when input GST exceeds output GST
                // the Net Payable bar gets 0. For example, a net of -400 becomes 0.
                builder.AddContent(129, TaxBar("Net Payable", Math.Max(decimal.Zero, NetTaxPayable), barScale, "#f59e0b"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(130, "article");
                builder.AddAttribute(131, "class", "tax-report-card");
                builder.AddMarkupContent(132, "<header><div><span>GST Split</span>\n                    <h2>Tax ledger</h2></div></header>");
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "tax-ledger");
                builder.AddMarkupContent(135, "<div class=\"tax-ledger-head\"><span>Tax</span>\n                    <span>Output</span>\n                    <span>Input</span>\n                    <span>Net</span></div>");
                // With no rows, a single tax-empty message replaces the ledger rows. That class
                // keeps it out of the .tax-ledger div:not(.tax-empty) grid rule.
                if (TaxRows.Count == 0)
                {
                    builder.AddMarkupContent(136, "<div class=\"tax-empty\">No GST rows for selected period.</div>");
                }
                else
                {
                    // Every iteration reuses sequences 137-145, and no key is set. Rows are
                    // therefore matched by position across renders.
                    foreach (var taxRow in TaxRows)
                    {
                        builder.OpenElement(137, "div");
                        builder.OpenElement(138, "strong");
                        builder.AddContent(139, taxRow.Label);
                        builder.CloseElement();
                        builder.OpenElement(140, "span");
                        builder.AddContent(141, CurrencyDisplay.Format(taxRow.OutputAmount));
                        builder.CloseElement();
                        builder.OpenElement(142, "span");
                        builder.AddContent(143, CurrencyDisplay.Format(taxRow.InputAmount));
                        builder.CloseElement();
                        builder.OpenElement(144, "span");
                        // Net is computed per row as output minus input and may be negative. For
                        // example, output 900 and input 1200 display the formatted -300.
                        builder.AddContent(145, CurrencyDisplay.Format(taxRow.OutputAmount - taxRow.InputAmount));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The Registers workspace shows up to four paged tables in a two-column grid: HSN,
            // sales, credit notes and, with ITC access, purchases.
            if (_activeTab == RegistersTab)
            {
                builder.OpenElement(146, "section");
                builder.AddAttribute(147, "class", "tax-register-grid");

                builder.OpenElement(148, "article");
                builder.AddAttribute(149, "class", "tax-report-card");
                builder.AddMarkupContent(150, "<header><div><span>HSN Summary</span>\n                    <h2>Product tax classification</h2></div></header>");
                // The HSN table pages ten rows at a time, like the other registers. Quantity is
                // passed to Plain as an object and rendered through its string form.
                AddTable(builder, 151, HsnRows, 10,
                    Header("HSN", "Qty", "Taxable", "GST"),
                    row => Cells(
                        Plain(row.HsnCode),
                        Plain(row.Quantity),
                        Plain(CurrencyDisplay.Format(row.Taxable)),
                        Bold(CurrencyDisplay.Format(row.Tax))),
                    "<div class=\"tax-empty\">No HSN rows found.</div>");
                builder.CloseElement();

                builder.OpenElement(152, "article");
                builder.AddAttribute(153, "class", "tax-report-card");
                builder.AddMarkupContent(154, "<header><div><span>Sales Register</span>\n                    <h2>Output GST invoices</h2></div></header>");
                // Dates are converted with ToLocalTime, which treats an Unspecified kind as UTC,
                // then formatted "dd MMM yyyy" with the current culture's month names. SubTotal is
                // shown as Taxable, and CustomerGstin falls back through DisplayOrDash. Eight
                // titles match eight cells.
                AddTable(builder, 155, SalesInvoices, 10,
                    Header("Invoice", "Date", "Outlet", "Type", "Customer GSTIN", "Taxable", "GST", "Total"),
                    invoice => Cells(
                        Plain(invoice.InvoiceNumber),
                        Plain(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy")),
                        Plain(invoice.OutletName),
                        Plain(invoice.GstDocumentType),
                        Plain(DisplayOrDash(invoice.CustomerGstin)),
                        Plain(CurrencyDisplay.Format(invoice.SubTotal)),
                        Plain(CurrencyDisplay.Format(invoice.Tax)),
                        Bold(CurrencyDisplay.Format(invoice.GrandTotal))),
                    "<div class=\"tax-empty\">No sales invoices found.</div>");
                builder.CloseElement();

                builder.OpenElement(156, "article");
                builder.AddAttribute(157, "class", "tax-report-card");
                builder.AddMarkupContent(158, "<header><div><span>Credit Note Register</span>\n                    <h2>Sales returns and GST reversal</h2></div></header>");
                // Seven columns. OriginalInvoiceNumber and CustomerGstin both go through
                // DisplayOrDash, so a blank value shows as a dash.
                AddTable(builder, 159, CreditNoteInvoices, 10,
                    Header("Credit Note", "Date", "Original Invoice", "Customer GSTIN", "Taxable", "GST", "Total"),
                    invoice => Cells(
                        Plain(invoice.InvoiceNumber),
                        Plain(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy")),
                        Plain(DisplayOrDash(invoice.OriginalInvoiceNumber)),
                        Plain(DisplayOrDash(invoice.CustomerGstin)),
                        Plain(CurrencyDisplay.Format(invoice.SubTotal)),
                        Plain(CurrencyDisplay.Format(invoice.Tax)),
                        Bold(CurrencyDisplay.Format(invoice.GrandTotal))),
                    "<div class=\"tax-empty\">No credit notes found.</div>");
                builder.CloseElement();

                if (CanViewPurchaseItc)
                {
                    builder.OpenElement(160, "article");
                    builder.AddAttribute(161, "class", "tax-report-card");
                    builder.AddMarkupContent(162, "<header><div><span>Purchase Register</span>\n                    <h2>Input GST GRNs</h2></div></header>");
                    // The purchase register lists _grnDetails directly. The same field's count
                    // appears in the Taxable Purchases KPI note.
                    AddTable(builder, 163, _grnDetails, 10,
                        Header("GRN", "Date", "Supplier", "Taxable", "GST", "Total"),
                        grn => Cells(
                            Plain(grn.GrnNumber),
                            Plain(grn.GrnDate.ToLocalTime().ToString("dd MMM yyyy")),
                            Plain(grn.SupplierName),
                            Plain(CurrencyDisplay.Format(grn.SubTotal)),
                            Plain(CurrencyDisplay.Format(grn.TaxTotal)),
                            Bold(CurrencyDisplay.Format(grn.GrandTotal))),
                        "<div class=\"tax-empty\">No completed GRNs found.</div>");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        // Closes the tax-report-page div opened first. The stylesheet is added after it as a
        // sibling markup frame and is re-emitted on every render.
        builder.CloseElement();
        // Raw string literal holding all the page CSS. It has light-theme rules, dark-theme
        // overrides that apply only when both html and body carry pos-dark-theme, and breakpoints
        // at 1100px and 640px that collapse the multi-column grids. Class names here must match
        // the strings used in the builder calls above and in the local functions below, such as
        // tax-data-table set by AddTable.
        builder.AddMarkupContent(164, """
<style>
    .tax-report-page {
        max-width: 1440px;
        margin: 0 auto;
        padding: 16px;
        display: flex;
        flex-direction: column;
        gap: 14px;
    }

    .tax-report-hero {
        display: flex;
        justify-content: space-between;
        gap: 14px;
        padding: 22px;
        border-radius: 18px;
        color: #fff;
        background: linear-gradient(135deg, #0b3f22, #0f766e);
    }

    .tax-report-hero span,
    .tax-report-card header span,
    .tax-kpi-grid span {
        font-size: 11px;
        font-weight: 950;
        text-transform: uppercase;
    }

    .tax-report-hero span {
        color: #bbf7d0;
    }

    .tax-report-hero h1,
    .tax-report-card h2 {
        margin: 3px 0;
        font-weight: 950;
    }

    .tax-report-hero p {
        margin: 0;
        color: #e7fff4;
        font-weight: 750;
    }

    .tax-filter-card,
    .tax-disabled-card,
    .tax-return-workspace,
    .tax-return-tabs article,
    .tax-report-card,
    .tax-kpi-grid div {
        border: 1px solid #d8e3dc;
        border-radius: 16px;
        background: #fff;
        box-shadow: 0 14px 34px rgba(15, 23, 42, .07);
    }

    .tax-disabled-card {
        display: flex;
        align-items: center;
        gap: 14px;
        padding: 22px;
        border-left: 5px solid #0f766e;
    }

    .tax-disabled-card .mud-icon-root {
        color: #0f766e;
        font-size: 42px;
    }

    .tax-disabled-card h2 {
        margin: 0 0 4px;
        font-weight: 950;
    }

    .tax-disabled-card p {
        margin: 0;
        color: #64748b;
        font-weight: 750;
    }

    .tax-filter-card {
        display: grid;
        grid-template-columns: minmax(360px, 1fr) auto;
        align-items: center;
        gap: 12px;
        padding: 12px;
    }

    .tax-date-fields,
    .tax-action-buttons {
        display: flex;
        align-items: center;
        gap: 10px;
        min-width: 0;
    }

    .tax-date-fields > * {
        flex: 1 1 220px;
        min-width: 180px;
    }

    .tax-action-buttons {
        justify-content: flex-end;
        flex-wrap: wrap;
    }

    .tax-action-buttons .mud-button-root {
        min-width: 92px;
        white-space: nowrap;
    }

    .tax-kpi-grid {
        display: grid;
        grid-template-columns: repeat(5, minmax(0, 1fr));
        gap: 10px;
    }

    .tax-kpi-grid div {
        padding: 14px;
    }

    .tax-kpi-grid span,
    .tax-kpi-grid small,
    .tax-report-card header span {
        display: block;
        color: #64748b;
        font-weight: 850;
    }

    .tax-kpi-grid strong {
        display: block;
        margin-top: 5px;
        color: #0f172a;
        font-size: 24px;
        font-weight: 950;
    }

    .tax-kpi-grid .payable strong {
        color: #b45309;
    }

    .tax-kpi-grid .credit strong {
        color: #0f766e;
    }

    .tax-workspace-tabs {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 10px;
        padding: 10px;
        border: 1px solid #d8e3dc;
        border-radius: 18px;
        background: #fff;
        box-shadow: 0 14px 34px rgba(15, 23, 42, .07);
    }

    .tax-workspace-tabs button {
        min-width: 0;
        display: grid;
        grid-template-columns: 38px minmax(0, 1fr);
        grid-template-areas:
            "icon title"
            "icon meta";
        align-items: center;
        gap: 0 10px;
        padding: 12px;
        border: 1px solid #e2e8f0;
        border-radius: 14px;
        background: #f8fafc;
        color: #0f172a;
        text-align: left;
        cursor: pointer;
    }

    .tax-workspace-tabs button .material-icons {
        grid-area: icon;
        width: 38px;
        height: 38px;
        display: grid;
        place-items: center;
        border-radius: 12px;
        background: #e8f8f2;
        color: #0f766e;
        font-size: 21px;
    }

    .tax-workspace-tabs button strong {
        grid-area: title;
        font-weight: 950;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .tax-workspace-tabs button small {
        grid-area: meta;
        color: #64748b;
        font-size: 11px;
        font-weight: 800;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .tax-workspace-tabs button.active {
        border-color: #0f766e;
        background: linear-gradient(135deg, #0b3f22, #0f766e);
        color: #fff;
        box-shadow: 0 14px 26px rgba(15, 118, 110, .18);
    }

    .tax-workspace-tabs button:disabled {
        opacity: .48;
        cursor: not-allowed;
        box-shadow: none;
    }

    .tax-workspace-tabs button.active .material-icons {
        color: #0f766e;
        background: #ecfdf5;
    }

    .tax-workspace-tabs button.active small {
        color: #d1fae5;
    }

    .tax-return-workspace {
        overflow: hidden;
    }

    .tax-return-workspace > header {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 16px;
        padding: 18px;
        border-bottom: 1px solid #d8e3dc;
        background: linear-gradient(135deg, #f0fdf4, #ecfeff);
    }

    .tax-return-workspace > header span,
    .tax-return-title small,
    .tax-mini-grid span,
    .tax-3b-grid span {
        color: #0f766e;
        font-size: 11px;
        font-weight: 950;
        letter-spacing: .02em;
        text-transform: uppercase;
    }

    .tax-return-workspace h2,
    .tax-return-title strong {
        margin: 2px 0;
        color: #0f172a;
        font-weight: 950;
    }

    .tax-return-workspace p,
    .tax-return-workspace > header small,
    .tax-return-title small,
    .tax-mini-grid small,
    .tax-3b-grid small {
        margin: 0;
        color: #64748b;
        font-weight: 750;
    }

    .tax-return-tabs {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 12px;
        padding: 14px;
        background: #f8fafc;
    }

    .tax-return-tabs article {
        padding: 14px;
        box-shadow: none;
    }

    .tax-return-title {
        display: flex;
        align-items: center;
        gap: 10px;
        margin-bottom: 12px;
    }

    .tax-return-title .material-icons {
        width: 42px;
        height: 42px;
        display: grid;
        place-items: center;
        border-radius: 13px;
        background: #dcfce7;
        color: #0f766e;
    }

    .tax-mini-grid,
    .tax-3b-grid {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 8px;
        margin-bottom: 12px;
    }

    .tax-mini-grid div,
    .tax-3b-grid div {
        min-width: 0;
        padding: 10px;
        border: 1px solid #e2e8f0;
        border-radius: 12px;
        background: #ffffff;
    }

    .tax-mini-grid strong,
    .tax-3b-grid strong {
        display: block;
        color: #0f172a;
        font-size: 18px;
        font-weight: 950;
        overflow-wrap: anywhere;
    }

    .tax-3b-grid {
        grid-template-columns: repeat(2, minmax(0, 1fr));
    }

    .tax-3b-grid div {
        min-height: 96px;
    }

    .compact-ledger {
        padding: 0;
    }

    .tax-empty.compact {
        min-height: 80px;
    }

    .tax-compliance-workspace {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 14px;
    }

    .tax-report-card header p {
        margin: 3px 0 0;
        color: #64748b;
        font-weight: 700;
    }

    .tax-upload-button {
        display: inline-flex;
        align-items: center;
        gap: 7px;
        padding: 10px 14px;
        border: 1px solid #0f766e;
        border-radius: 999px;
        color: #0f766e;
        background: #fff;
        font-weight: 950;
        cursor: pointer;
        white-space: nowrap;
    }

    .tax-upload-button input {
        display: none;
    }

    .tax-readiness-grid {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 8px;
        padding: 14px;
        border-bottom: 1px solid #e2e8f0;
        background: #f8fafc;
    }

    .tax-readiness-grid div {
        padding: 10px;
        border: 1px solid #e2e8f0;
        border-radius: 12px;
        background: #fff;
    }

    .tax-readiness-grid span,
    .tax-readiness-grid small {
        display: block;
        color: #64748b;
        font-size: 11px;
        font-weight: 900;
        text-transform: uppercase;
    }

    .tax-readiness-grid strong {
        display: block;
        color: #0f172a;
        font-size: 20px;
        font-weight: 950;
        overflow-wrap: anywhere;
    }

    .tax-status-ok,
    .tax-status-missing,
    .tax-status-difference,
    .tax-readiness-ok,
    .tax-readiness-risk {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-height: 28px;
        padding: 5px 10px;
        border-radius: 999px;
        font-size: 12px;
        font-weight: 950;
    }

    .tax-status-ok,
    .tax-readiness-ok {
        color: #166534;
        background: #dcfce7;
    }

    .tax-status-missing,
    .tax-readiness-risk {
        color: #991b1b;
        background: #fee2e2;
    }

    .tax-status-difference {
        color: #92400e;
        background: #fef3c7;
    }

    .tax-report-grid,
    .tax-register-grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 14px;
    }

    .tax-report-card {
        overflow: hidden;
    }

    .tax-report-card header {
        display: flex;
        justify-content: space-between;
        gap: 12px;
        padding: 16px;
        border-bottom: 1px solid #e2e8f0;
        background: #f8fafc;
    }

    .tax-bars,
    .tax-ledger {
        padding: 16px;
    }

    .tax-bar-row {
        display: grid;
        grid-template-columns: 120px 1fr 110px;
        align-items: center;
        gap: 10px;
        margin-bottom: 12px;
        font-weight: 850;
    }

    .tax-bar-track {
        height: 12px;
        border-radius: 999px;
        background: #e2e8f0;
        overflow: hidden;
    }

    .tax-bar-track span {
        display: block;
        height: 100%;
        border-radius: inherit;
    }

    .tax-ledger-head,
    .tax-ledger div:not(.tax-empty) {
        display: grid;
        grid-template-columns: 1.3fr repeat(3, 1fr);
        gap: 10px;
        padding: 10px 0;
        border-bottom: 1px solid #e2e8f0;
    }

    .tax-ledger-head {
        color: #64748b;
        font-size: 12px;
        font-weight: 950;
        text-transform: uppercase;
    }

    .tax-empty {
        min-height: 120px;
        display: grid;
        place-items: center;
        color: #0f766e;
        font-weight: 850;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-report-page {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-report-hero {
        border: 1px solid rgba(45, 212, 191, .38);
        background: linear-gradient(135deg, rgba(6, 22, 39, .98), rgba(13, 116, 105, .94));
        box-shadow: 0 18px 38px rgba(0, 0, 0, .28);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-filter-card,
    html.pos-dark-theme body.pos-dark-theme .tax-disabled-card,
    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace,
    html.pos-dark-theme body.pos-dark-theme .tax-return-tabs article,
    html.pos-dark-theme body.pos-dark-theme .tax-report-card,
    html.pos-dark-theme body.pos-dark-theme .tax-kpi-grid div,
    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs {
        border-color: rgba(51, 65, 85, .95);
        background: #111827;
        box-shadow: 0 18px 36px rgba(0, 0, 0, .24);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-filter-card,
    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs,
    html.pos-dark-theme body.pos-dark-theme .tax-return-tabs,
    html.pos-dark-theme body.pos-dark-theme .tax-report-card header,
    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace > header,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-grid {
        border-color: rgba(51, 65, 85, .95);
        background: linear-gradient(180deg, rgba(17, 24, 39, .98), rgba(15, 23, 42, .98));
    }

    html.pos-dark-theme body.pos-dark-theme .tax-date-fields .mud-input,
    html.pos-dark-theme body.pos-dark-theme .tax-date-fields .mud-input-slot {
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-date-fields .mud-input-label,
    html.pos-dark-theme body.pos-dark-theme .tax-date-fields .mud-input-adornment {
        color: #93c5fd;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-date-fields .mud-input-outlined-border {
        border-color: rgba(148, 163, 184, .36);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-action-buttons .mud-button {
        border-color: rgba(148, 163, 184, .42);
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-action-buttons .mud-button-filled {
        border-color: rgba(45, 212, 191, .58);
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-kpi-grid div,
    html.pos-dark-theme body.pos-dark-theme .tax-mini-grid div,
    html.pos-dark-theme body.pos-dark-theme .tax-3b-grid div,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-grid div {
        border-color: rgba(51, 65, 85, .95);
        background: linear-gradient(145deg, rgba(19, 78, 74, .72), rgba(15, 23, 42, .98) 70%);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-kpi-grid span,
    html.pos-dark-theme body.pos-dark-theme .tax-kpi-grid small,
    html.pos-dark-theme body.pos-dark-theme .tax-report-card header span,
    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace > header span,
    html.pos-dark-theme body.pos-dark-theme .tax-return-title small,
    html.pos-dark-theme body.pos-dark-theme .tax-mini-grid span,
    html.pos-dark-theme body.pos-dark-theme .tax-3b-grid span,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-grid span,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-grid small {
        color: #a7f3d0;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-kpi-grid strong,
    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace h2,
    html.pos-dark-theme body.pos-dark-theme .tax-return-title strong,
    html.pos-dark-theme body.pos-dark-theme .tax-mini-grid strong,
    html.pos-dark-theme body.pos-dark-theme .tax-3b-grid strong,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-grid strong,
    html.pos-dark-theme body.pos-dark-theme .tax-report-card h2,
    html.pos-dark-theme body.pos-dark-theme .tax-ledger strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace p,
    html.pos-dark-theme body.pos-dark-theme .tax-return-workspace > header small,
    html.pos-dark-theme body.pos-dark-theme .tax-return-title small,
    html.pos-dark-theme body.pos-dark-theme .tax-mini-grid small,
    html.pos-dark-theme body.pos-dark-theme .tax-3b-grid small,
    html.pos-dark-theme body.pos-dark-theme .tax-report-card header p,
    html.pos-dark-theme body.pos-dark-theme .tax-disabled-card p {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs button {
        border-color: rgba(51, 65, 85, .95);
        color: #f8fafc;
        background: rgba(19, 78, 74, .66);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs button .material-icons,
    html.pos-dark-theme body.pos-dark-theme .tax-return-title .material-icons {
        color: #22c55e;
        background: rgba(34, 197, 94, .16);
        border: 1px solid rgba(34, 197, 94, .35);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs button small {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs button.active {
        border-color: rgba(45, 212, 191, .76);
        background: linear-gradient(135deg, #047857, #0f766e);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-workspace-tabs button.active .material-icons {
        color: #064e3b;
        background: #d1fae5;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-upload-button {
        border-color: rgba(45, 212, 191, .58);
        color: #ccfbf1;
        background: rgba(20, 184, 166, .12);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-bars,
    html.pos-dark-theme body.pos-dark-theme .tax-ledger {
        background: #111827;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-bar-row,
    html.pos-dark-theme body.pos-dark-theme .tax-ledger div:not(.tax-empty) {
        color: #e2e8f0;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-bar-track {
        background: #334155;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-ledger-head,
    html.pos-dark-theme body.pos-dark-theme .tax-ledger div:not(.tax-empty) {
        border-color: rgba(51, 65, 85, .95);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-ledger-head {
        color: #a7f3d0;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-container,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-root,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-body,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-foot,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-pagination {
        color: #f8fafc;
        background: #111827;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-head {
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-head .mud-table-cell {
        border-color: rgba(94, 234, 212, .18);
        color: #ecfeff;
        font-weight: 950;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-cell {
        border-color: rgba(51, 65, 85, .95);
        color: #ffffff;
        font-weight: 750;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-row:hover {
        background: rgba(20, 184, 166, .10);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-pagination-toolbar,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-pagination-caption,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-select,
    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-select-input {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-pagination-actions .mud-icon-button {
        margin-left: 6px;
        border: 1px solid rgba(148, 163, 184, .18);
        background: rgba(30, 41, 59, .78);
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-data-table .mud-table-pagination-actions .mud-icon-button:not(.mud-button-disabled):hover {
        border-color: rgba(45, 212, 191, .55);
        background: rgba(20, 184, 166, .18);
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-empty {
        color: #5eead4;
    }

    html.pos-dark-theme body.pos-dark-theme .tax-status-ok,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-ok {
        color: #86efac;
        background: rgba(22, 101, 52, .34);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-status-missing,
    html.pos-dark-theme body.pos-dark-theme .tax-readiness-risk {
        color: #fecaca;
        background: rgba(127, 29, 29, .38);
    }

    html.pos-dark-theme body.pos-dark-theme .tax-status-difference {
        color: #fde68a;
        background: rgba(120, 53, 15, .38);
    }

    @media (max-width: 1100px) {
        .tax-kpi-grid,
        .tax-workspace-tabs,
        .tax-return-tabs,
        .tax-compliance-workspace,
        .tax-report-grid,
        .tax-register-grid {
            grid-template-columns: 1fr;
        }

        .tax-mini-grid,
        .tax-3b-grid,
        .tax-readiness-grid {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }

        .tax-filter-card {
            grid-template-columns: 1fr;
        }

        .tax-date-fields,
        .tax-action-buttons {
            flex-wrap: wrap;
        }

        .tax-action-buttons {
            justify-content: flex-start;
        }
    }

    @media (max-width: 640px) {
        .tax-workspace-tabs {
            grid-template-columns: 1fr;
        }

        .tax-return-workspace > header {
            flex-direction: column;
        }

        .tax-mini-grid,
        .tax-3b-grid,
        .tax-readiness-grid {
            grid-template-columns: 1fr;
        }
    }
</style>
""");

        // Wraps MudDatePicker in the outlined, dense style. It is not static because
        // EventCallback.Factory.Create takes this component as receiver, so the component
        // re-renders with the new date after onChanged runs.
        void AddDatePicker(RenderTreeBuilder b, int sequence, string label, DateTime? date, Action<DateTime?> onChanged)
        {
            b.OpenComponent<MudDatePicker>(sequence);
            // Parameter sequences restart at 1 inside each opened component; they only need to be
            // unique among that component's own attributes.
            b.AddComponentParameter(1, "Label", label);
            b.AddComponentParameter(2, "Variant", Variant.Outlined);
            b.AddComponentParameter(3, "Margin", Margin.Dense);
            b.AddComponentParameter(4, "Date", date);
            b.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, onChanged));
            b.CloseComponent();
        }

        // Wraps MudButton and hands the SVG icon markup to StartIcon. The Func<Task> handler
        // becomes an EventCallback<MouseEventArgs>, so its task is awaited and the component
        // re-renders after it completes.
        void AddActionButton(RenderTreeBuilder b, int sequence, Variant variant, string icon, bool disabled, Func<Task> onClick, string text)
        {
            b.OpenComponent<MudButton>(sequence);
            b.AddComponentParameter(1, "Variant", variant);
            b.AddComponentParameter(2, "Color", Color.Primary);
            b.AddComponentParameter(3, "StartIcon", icon);
            b.AddComponentParameter(4, "Disabled", disabled);
            b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            // The label text becomes ChildContent through Plain, so it is rendered as encoded
            // text, not markup.
            b.AddComponentParameter(6, "ChildContent", Plain(text));
            b.CloseComponent();
        }

        // Emits a plain HTML button whose content is raw markup (icon, title and subtitle)
        // inserted as given. Its look comes from the .tax-workspace-tabs button rules in the
        // stylesheet.
        void AddTabButton(RenderTreeBuilder b, int sequence, string cssClass, bool disabled, Action select, string content)
        {
            b.OpenElement(sequence, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", cssClass);
            // Blazor omits a boolean attribute whose value is false and renders it when true, so
            // disabled appears only on tabs that are turned off.
            b.AddAttribute(3, "disabled", disabled);
            // select is synchronous, but wrapping it in an EventCallback with this as receiver
            // still triggers a re-render after it runs. That re-render is what swaps the visible
            // workspace after a tab click.
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, select));
            b.AddMarkupContent(5, content);
            b.CloseElement();
        }

        // Static because it needs no component state. Renders a tax-disabled-card section holding
        // a MudIcon built from the SVG markup, followed by the given raw HTML body.
        static void AddNoticeCard(RenderTreeBuilder b, int sequence, string icon, string content)
        {
            b.OpenElement(sequence, "section");
            b.AddAttribute(1, "class", "tax-disabled-card");
            b.OpenComponent<MudIcon>(2);
            b.AddComponentParameter(3, "Icon", icon);
            b.CloseComponent();
            b.AddMarkupContent(4, content);
            b.CloseElement();
        }

        // Builds one stat card: the label in a span, the value in strong and the note in small.
        // The value is an object, so counts and preformatted currency strings both work.
        static void AddStat(RenderTreeBuilder b, int sequence, string label, object? value, string? note, string? cssClass = null)
        {
            b.OpenElement(sequence, "div");
            // A null cssClass makes Blazor omit the class attribute entirely. Only the Net GST
            // cards pass one, NetPayableClass.
            b.AddAttribute(1, "class", cssClass);
            b.OpenElement(2, "span");
            b.AddContent(3, label);
            b.CloseElement();
            b.OpenElement(4, "strong");
            // AddContent writes the value's string form as encoded text, and null renders nothing.
            b.AddContent(5, value);
            b.CloseElement();
            b.OpenElement(6, "small");
            b.AddContent(7, note);
            b.CloseElement();
            b.CloseElement();
        }

        // Generic wrapper over MudTable<TItem>. Every table here shares dense hover styling, the
        // tax-data-table class that the dark theme targets, zero elevation and a pager.
        static void AddTable<TItem>(RenderTreeBuilder b, int sequence, IEnumerable<TItem> items, int rowsPerPage, RenderFragment header, RenderFragment<TItem> rowTemplate, string emptyMarkup)
        {
            b.OpenComponent<MudTable<TItem>>(sequence);
            b.AddComponentParameter(1, "Class", "tax-data-table");
            // Items is the whole collection, and MudTable pages through it itself, so callers pass
            // full lists rather than a single page.
            b.AddComponentParameter(2, "Items", items);
            b.AddComponentParameter(3, "Dense", true);
            b.AddComponentParameter(4, "Hover", true);
            b.AddComponentParameter(5, "Elevation", 0);
            b.AddComponentParameter(6, "RowsPerPage", rowsPerPage);
            // Parameters are set by string name, so each name must match a MudTable parameter
            // exactly; the compiler does not check them.
            b.AddComponentParameter(7, "HeaderContent", header);
            b.AddComponentParameter(8, "RowTemplate", rowTemplate);
            // NoRecordsContent renders emptyMarkup as raw HTML whenever the collection has no
            // items.
            b.AddComponentParameter(9, "NoRecordsContent", (RenderFragment)(empty => empty.AddMarkupContent(0, emptyMarkup)));
            b.AddComponentParameter(10, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                // The caller's page size is inserted second in the options. For example, 8 gives
                // 5, 8, 25, 50 and 10 gives 5, 10, 25, 50.
                pager.AddComponentParameter(1, "PageSizeOptions", new[] { 5, rowsPerPage, 25, 50 });
                pager.CloseComponent();
            }));
            b.CloseComponent();
        }

        // Builds the return card title as a markup string. The three values are inserted without
        // HTML encoding, and every call in this method passes fixed literals.
        static string ReturnTitle(string icon, string title, string subtitle) =>
            $"<div class=\"tax-return-title\"><span class=\"material-icons\">{icon}</span>\n                    <div><strong>{title}</strong>\n                        <small>{subtitle}</small></div></div>";

        // Wraps any value as a fragment that writes it as encoded text. It is used for headers,
        // button labels and most table cells.
        static RenderFragment Plain(object? value) => b => b.AddContent(0, value);

        // Same as Plain but inside a strong element. Tables use it to emphasise their tax or total
        // column.
        static RenderFragment Bold(object? value) => b =>
        {
            b.OpenElement(0, "strong");
            b.AddContent(1, value);
            b.CloseElement();
        };

        // Emits one MudTh per title, in the given order. Every title shares sequence 0 because
        // each iteration adds a sibling component frame.
        static RenderFragment Header(params string[] titles) => b =>
        {
            foreach (var title in titles)
            {
                b.OpenComponent<MudTh>(0);
                b.AddComponentParameter(1, "ChildContent", Plain(title));
                b.CloseComponent();
            }
        };

        // Emits one MudTd per fragment, in order. Nothing pairs cells with headers, so each row
        // template must pass as many cells as its Header call has titles.
        static RenderFragment Cells(params RenderFragment[] cells) => b =>
        {
            foreach (var cell in cells)
            {
                b.OpenComponent<MudTd>(0);
                b.AddComponentParameter(1, "ChildContent", cell);
                b.CloseComponent();
            }
        };
    }
}
