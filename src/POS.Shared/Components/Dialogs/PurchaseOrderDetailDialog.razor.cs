/*
 * Shows one purchase order in a MudBlazor dialog whose render tree is built by hand, with Close,
 * Export CSV and Print PO actions. All displayed and exported values come from the PurchaseOrder
 * parameter. Printing builds a standalone HTML document and a plain-text summary and sends both to
 * the print dispatch API. It opens a browser print window through the posPrint.printHtml interop
 * call when the dispatch fails or asks for browser printing. CSV export builds one text file
 * holding a summary block and an item block, and the browser downloads it through
 * posPrint.downloadText.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Globalization;
using System.Net;
using System.Text;

namespace POS.Shared.Components.Dialogs;

public class PurchaseOrderDetailDialog : ComponentBase
{
    #region Injected Services

    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = null!;

    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    #endregion

    #region Parameters

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog as a cascading value. Only Close uses it, to
    /// dismiss the dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// The default instance keeps the property non-null until the caller assigns a purchase order.
    /// EditorRequired only produces a build-time warning, so nothing forces callers to set it.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public PurchaseOrderDto PurchaseOrder { get; set; } = new();

    #endregion

    #region Rendering

    /// <summary>
    /// Wraps the content in MudDialog through its DialogContent and DialogActions fragments. The
    /// style block is added as a sibling after the dialog component, so the CSS goes into the page
    /// rather than into the dialog body. Sequence numbers are fixed literals so the renderer can
    /// diff frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
        builder.AddMarkupContent(3, DialogStyle());
    }

    /// <summary>
    /// Runs as its own render fragment, so its sequence numbers are separate from those in
    /// BuildRenderTree. The output is a header card, a four-cell metrics strip, one grid row per
    /// line and an optional notes alert.
    /// </summary>
    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "purchase-order-dialog-v2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "po-head-v2");
        builder.OpenElement(4, "div");
        builder.OpenComponent<MudText>(5);
        builder.AddAttribute(6, "Typo", Typo.h6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, PurchaseOrder.PurchaseOrderNumber)));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(8);
        builder.AddAttribute(9, "Typo", Typo.body2);
        builder.AddAttribute(10, "Color", Color.Secondary);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, $"{PurchaseOrder.SupplierName} | {PurchaseOrder.OutletName}")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddAttribute(13, "Typo", Typo.caption);
        builder.AddAttribute(14, "Color", Color.Secondary);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(0, $"Order date {PurchaseOrder.OrderDate:dd MMM yyyy}")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<MudChip<string>>(16);
        builder.AddAttribute(17, "Size", Size.Small);
        // The chip colour comes from StatusColor, which compares case-insensitively; for example
        // "received" gives Success.
        builder.AddAttribute(18, "Color", StatusColor(PurchaseOrder.Status));
        builder.AddAttribute(19, "Variant", Variant.Filled);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, PurchaseOrder.Status)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "po-meta-v2");
        builder.OpenElement(23, "div");
        // Only the fixed labels are added as raw markup. Every value from the order goes through
        // AddContent, which renders it as encoded text.
        builder.AddMarkupContent(24, "<span>Items</span>");
        builder.OpenElement(25, "strong");
        builder.AddContent(26, PurchaseOrder.ItemCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(27, "div");
        builder.AddMarkupContent(28, "<span>Quantity</span>");
        builder.OpenElement(29, "strong");
        builder.AddContent(30, PurchaseOrder.SuggestedQuantity);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(31, "div");
        builder.AddMarkupContent(32, "<span>Estimated Value</span>");
        builder.OpenElement(33, "strong");
        // Money values go through CurrencyDisplay.Format, so the dialog shows the same currency
        // format as the printed document and the text summary.
        builder.AddContent(34, CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(35, "div");
        builder.AddMarkupContent(36, "<span>Supplier</span>");
        builder.OpenElement(37, "strong");
        builder.AddContent(38, PurchaseOrder.SupplierName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "po-lines-v2");
        builder.AddMarkupContent(41, "<div class=\"po-line-v2 head\"><span>Item</span><span>Qty</span><span>Unit Cost</span><span>Total</span></div>");
        // Each iteration reuses the same sequence numbers and no key is set. On re-render, rows
        // are matched to lines by position.
        foreach (var line in PurchaseOrder.Lines)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "po-line-v2");
            builder.OpenElement(44, "span");
            builder.OpenElement(45, "strong");
            builder.AddContent(46, line.DisplayName);
            builder.CloseElement();
            builder.OpenElement(47, "small");
            // A blank or whitespace barcode is shown as "-". For example, category "Grains" with
            // no barcode renders "Grains | -".
            builder.AddContent(48, $"{line.CategoryName} | {DisplayOrDash(line.Barcode)}");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(49, "span");
            builder.AddContent(50, line.SuggestedQuantity);
            builder.CloseElement();
            builder.OpenElement(51, "span");
            builder.AddContent(52, CurrencyDisplay.Format(line.UnitCost));
            builder.CloseElement();
            builder.OpenElement(53, "span");
            builder.AddContent(54, CurrencyDisplay.Format(line.LineTotal));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The alert is left out entirely when Notes is null, empty or only whitespace.
        if (!string.IsNullOrWhiteSpace(PurchaseOrder.Notes))
        {
            builder.OpenComponent<MudAlert>(55);
            builder.AddAttribute(56, "Severity", Severity.Info);
            builder.AddAttribute(57, "Dense", true);
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, PurchaseOrder.Notes)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        // Callbacks are created with this component as the receiver, so the dialog re-renders
        // after each handler finishes.
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Text);
        builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Close")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddAttribute(5, "Variant", Variant.Outlined);
        builder.AddAttribute(6, "Color", Color.Primary);
        builder.AddAttribute(7, "StartIcon", Icons.Material.Filled.Download);
        builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsvAsync));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Export CSV")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(10);
        builder.AddAttribute(11, "Variant", Variant.Filled);
        builder.AddAttribute(12, "Color", Color.Primary);
        builder.AddAttribute(13, "StartIcon", Icons.Material.Filled.Print);
        builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Print PO")));
        builder.CloseComponent();
    }

    #endregion

    #region Actions

    private void Close()
    {
        MudDialog.Close();
    }

    /// <summary>
    /// The HTML is built once and passed both to the dispatch request and to any browser-print
    /// fallback, so both routes print identical content.
    /// </summary>
    private async Task PrintAsync()
    {
        var html = BuildPrintHtml();
        await DispatchOrPrintInBrowserAsync(
            "Purchase Order",
            $"Purchase Order {PurchaseOrder.PurchaseOrderNumber}",
            html,
            BuildTextSummary(),
            PurchaseOrder.PurchaseOrderNumber,
            PurchaseOrder.OutletId);
    }

    private async Task ExportCsvAsync()
    {
        // The file name is the order number with invalid file-name characters replaced by '-'. For
        // example, "PO/0042" becomes "PO-0042-purchase-order.csv". The MIME type declares UTF-8
        // for the downloaded text.
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", $"{SafeFileName(PurchaseOrder.PurchaseOrderNumber)}-purchase-order.csv", BuildCsv(), "text/csv;charset=utf-8");
    }

    /// <summary>
    /// Builds a complete document with its own embedded style block, so it renders the same inside
    /// a print window or wherever the dispatch service sends it. Every order-derived value passes
    /// through Html before insertion, which keeps names or notes containing '&lt;' or '&amp;' from
    /// becoming markup.
    /// </summary>
    private string BuildPrintHtml()
    {
        var builder = new StringBuilder();
        builder.Append("<main class=\"purchase-doc-print\">");
        builder.Append(PrintDocumentStyle());
        // The date uses the current culture's month abbreviations, as the dialog header does.
        builder.Append("<header class=\"doc-head\"><div><span class=\"eyebrow\">Purchasing</span><h1>Purchase Order</h1><p>")
            .Append(Html(PurchaseOrder.PurchaseOrderNumber))
            .Append(" | ")
            .Append(Html(PurchaseOrder.OrderDate.ToString("dd MMM yyyy")))
            .Append("</p></div><div class=\"doc-badge\">")
            .Append(Html(PurchaseOrder.Status))
            .Append("</div></header>");
        builder.Append("<section class=\"doc-grid\">");
        builder.Append(PrintBox("Outlet", PurchaseOrder.OutletName));
        builder.Append(PrintBox("Supplier", PurchaseOrder.SupplierName));
        builder.Append(PrintBox("PO Date", PurchaseOrder.OrderDate.ToString("dd MMM yyyy")));
        builder.Append(PrintBox("Items", PurchaseOrder.ItemCount.ToString()));
        builder.Append(PrintBox("Quantity", PurchaseOrder.SuggestedQuantity.ToString()));
        builder.Append(PrintBox("Estimated Value", CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal)));
        builder.Append("</section>");

        builder.Append("<section class=\"doc-section\"><h2>Order Items</h2><table>")
            .Append("<thead><tr><th>Item</th><th>Barcode</th><th>Qty</th><th>Unit Cost</th><th>Total</th></tr></thead><tbody>");
        // Each line becomes one table row. The category goes under the item name, and a blank
        // barcode prints as "-" like in the dialog.
        foreach (var line in PurchaseOrder.Lines)
        {
            builder.Append("<tr>")
                .Append("<td><strong>").Append(Html(line.DisplayName)).Append("</strong><br><small>").Append(Html(line.CategoryName)).Append("</small></td>")
                .Append("<td>").Append(Html(DisplayOrDash(line.Barcode))).Append("</td>")
                .Append("<td>").Append(line.SuggestedQuantity).Append("</td>")
                .Append("<td>").Append(Html(CurrencyDisplay.Format(line.UnitCost))).Append("</td>")
                .Append("<td>").Append(Html(CurrencyDisplay.Format(line.LineTotal))).Append("</td>")
                .Append("</tr>");
        }
        builder.Append("</tbody></table></section>");

        // The empty first div fills the wide left column of the two-column grid, which pushes the
        // totals table to the right.
        builder.Append("<section class=\"doc-total-section\"><div></div><table><tbody>")
            .Append("<tr><td>Total Quantity</td><td>").Append(PurchaseOrder.SuggestedQuantity).Append("</td></tr>")
            .Append("<tr><td>Estimated Total</td><td>").Append(Html(CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal))).Append("</td></tr>")
            .Append("</tbody></table></section>");

        if (!string.IsNullOrWhiteSpace(PurchaseOrder.Notes))
        {
            builder.Append("<section class=\"doc-section\"><h2>Notes</h2><div class=\"note\">")
                .Append(Html(PurchaseOrder.Notes))
                .Append("</div></section>");
        }

        builder.Append(PrintSignatures("Prepared By", "Supplier Acknowledgement", "Authorized By"));
        // The footer timestamp is the local time at the moment the HTML is built, not the order
        // date.
        builder.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// Produces two CSV blocks joined with CRLF line endings: a Metric,Value summary, then a blank
    /// line, an "Items" title and the item table. Text fields are always quoted through Csv. Item
    /// numbers use the invariant culture, so decimals always use '.'. Example line: DisplayName
    /// Rice "5kg", category Grains, no barcode, qty 3, unit cost 2.5 and total 7.5 gives "Rice
    /// ""5kg""","Grains","",3,2.50,7.50.
    /// </summary>
    private string BuildCsv()
    {
        var rows = new[]
        {
            ("Purchase Order", PurchaseOrder.PurchaseOrderNumber),
            ("Outlet", PurchaseOrder.OutletName),
            ("Supplier", PurchaseOrder.SupplierName),
            ("Status", PurchaseOrder.Status),
            ("Order Date", PurchaseOrder.OrderDate.ToString("dd MMM yyyy")),
            ("Quantity", PurchaseOrder.SuggestedQuantity.ToString()),
            ("Estimated Total", PurchaseOrder.EstimatedTotal.ToString("0.00"))
        };

        var summary = "Metric,Value\r\n" + string.Join("\r\n", rows.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}"));
        var items = PurchaseOrder.Lines.Select(line =>
            string.Join(",",
                Csv(line.DisplayName),
                Csv(line.CategoryName),
                Csv(line.Barcode),
                line.SuggestedQuantity.ToString(CultureInfo.InvariantCulture),
                line.UnitCost.ToString("0.00", CultureInfo.InvariantCulture),
                line.LineTotal.ToString("0.00", CultureInfo.InvariantCulture)));

        return summary
            + "\r\n\r\nItems\r\n"
            + "Item,Category,Barcode,Qty,Unit Cost,Line Total\r\n"
            + string.Join("\r\n", items);
    }

    /// <summary>
    /// There are three outcomes. On failure or missing data, it warns and opens the browser print
    /// window. When the server handled printing, it only reports the server message, as Success if
    /// the bridge is online and Warning otherwise. When the server asks for browser printing, it
    /// opens the window and reports the message only if the window actually opened.
    /// </summary>
    private async Task DispatchOrPrintInBrowserAsync(string printType, string title, string html, string text, string? referenceNumber, int? outletId)
    {
        var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
        {
            OutletId = outletId,
            PrintType = printType,
            Title = title,
            HtmlContent = html,
            TextContent = text,
            ReferenceNumber = referenceNumber
        });

        if (!dispatch.IsSuccess || dispatch.Data is null)
        {
            // The server's error text is preferred over the generic message when one is supplied.
            // The fallback's own result is ignored because PrintInBrowserAsync already warns when
            // it is blocked.
            Snackbar.Add(dispatch.ErrorMessage ?? "Print dispatch is unavailable. Opening browser print fallback.", Severity.Warning);
            await PrintInBrowserAsync(title, html);
            return;
        }

        if (!dispatch.Data.RequiresBrowserPrint)
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
            return;
        }

        // If the popup was blocked, the dispatch message is skipped so the user sees only the
        // popup warning. A null Route downgrades the message to Info.
        if (await PrintInBrowserAsync(title, html))
        {
            Snackbar.Add(
                dispatch.Data.Message,
                dispatch.Data.Route is null ? Severity.Info : Severity.Success);
        }
    }

    /// <summary>
    /// Returns the bool that posPrint.printHtml reports. A false result shows a popup-blocked
    /// warning, and callers use it to decide whether to add their own message.
    /// </summary>
    private async Task<bool> PrintInBrowserAsync(string title, string html)
    {
        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", title, html);
        if (!opened)
        {
            Snackbar.Add("Browser blocked the print window. Allow popups and try again.", Severity.Warning);
        }

        return opened;
    }

    /// <summary>
    /// The plain-text version sent with the dispatch request for text-only printers. Lines are
    /// joined with the running platform's newline, and the total uses the same currency format as
    /// the dialog.
    /// </summary>
    private string BuildTextSummary()
    {
        return string.Join(Environment.NewLine, new[]
        {
            $"Purchase Order: {PurchaseOrder.PurchaseOrderNumber}",
            $"Outlet: {PurchaseOrder.OutletName}",
            $"Supplier: {PurchaseOrder.SupplierName}",
            $"Status: {PurchaseOrder.Status}",
            $"Qty: {PurchaseOrder.SuggestedQuantity}",
            $"Estimated Total: {CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal)}"
        });
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Matching ignores case, and any status other than the three listed, such as "Draft", falls
    /// through to Warning.
    /// </summary>
    private static Color StatusColor(string status)
    {
        return status switch
        {
            var value when value.Equals("Received", StringComparison.OrdinalIgnoreCase) => Color.Success,
            var value when value.Equals("Partially Received", StringComparison.OrdinalIgnoreCase) => Color.Info,
            var value when value.Equals("Cancelled", StringComparison.OrdinalIgnoreCase) => Color.Error,
            _ => Color.Warning
        };
    }

    private static string DisplayOrDash(string? value)
        => string.IsNullOrWhiteSpace(value) ? "-" : value;

    /// <summary>
    /// Null becomes an empty string before encoding, so callers can pass optional fields directly.
    /// </summary>
    private static string Html(string? value)
        => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Always wraps the value in quotes and doubles any inner quote. For example, He said "hi"
    /// becomes "He said ""hi""", and null becomes "". Commas and line breaks inside the value
    /// therefore stay within one field.
    /// </summary>
    private static string Csv(string? value)
    {
        var text = value ?? string.Empty;
        return $"\"{text.Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Replaces characters one for one, so the length is unchanged. The set of invalid characters
    /// comes from the platform the code runs on.
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(value.Select(ch => invalid.Contains(ch) ? '-' : ch).ToArray());
    }

    /// <summary>
    /// Both the label and the value are HTML-encoded, so callers pass raw text.
    /// </summary>
    private static string PrintBox(string label, string value)
        => $"<div class=\"doc-box\"><span>{Html(label)}</span><strong>{Html(value)}</strong></div>";

    /// <summary>
    /// Each empty span is drawn as the signature line by the border-top rule in PrintDocumentStyle.
    /// The encoded caption sits centred under it.
    /// </summary>
    private static string PrintSignatures(string first, string second, string third)
        => $"<section class=\"doc-signatures\"><div><span></span><strong>{Html(first)}</strong></div><div><span></span><strong>{Html(second)}</strong></div><div><span></span><strong>{Html(third)}</strong></div></section>";

    /// <summary>
    /// Sets an A4 page with 10mm margins. The class names here must stay in step with those written
    /// by BuildPrintHtml, PrintBox and PrintSignatures, or the printed layout loses its styling.
    /// </summary>
    private static string PrintDocumentStyle()
        => @"<style>@page{size:A4;margin:10mm}.purchase-doc-print{font-family:Arial,sans-serif;color:#0f172a;font-size:12px}.doc-head{display:flex;justify-content:space-between;gap:16px;align-items:flex-start;border-bottom:3px solid #0f766e;padding-bottom:12px;margin-bottom:12px}.doc-head h1{margin:2px 0;font-size:24px}.doc-head p{margin:2px 0;color:#475569}.eyebrow{color:#0f766e;font-size:11px;font-weight:800;text-transform:uppercase;letter-spacing:.04em}.doc-badge{padding:8px 14px;border-radius:999px;background:#ecfdf5;color:#0f766e;font-weight:800;border:1px solid #b7e4d6}.doc-grid{display:grid;grid-template-columns:repeat(3,1fr);gap:8px;margin-bottom:12px}.doc-box{border:1px solid #dbe5e1;border-radius:8px;padding:8px;background:#f8fafc}.doc-box span{display:block;color:#64748b;font-size:10px;font-weight:800;text-transform:uppercase}.doc-box strong{display:block;margin-top:4px;font-size:13px}.doc-section{margin-top:12px}.doc-section h2{font-size:14px;margin:0 0 6px;color:#0f766e}table{width:100%;border-collapse:collapse}th{background:#0f172a;color:white;text-align:left;font-size:10px;text-transform:uppercase;padding:7px}td{border:1px solid #e2e8f0;padding:7px;vertical-align:top}.doc-total-section{display:grid;grid-template-columns:1fr 260px;gap:12px;margin-top:12px}.doc-total-section table td:first-child{font-weight:800}.doc-total-section table tr:last-child td{background:#ecfdf5;font-weight:900;color:#0f766e}.note{border:1px solid #b7e4d6;background:#ecfdf5;border-radius:8px;padding:10px;color:#0f766e}.doc-signatures{display:grid;grid-template-columns:repeat(3,1fr);gap:18px;margin-top:36px}.doc-signatures span{display:block;border-top:1px solid #334155;height:1px}.doc-signatures strong{display:block;text-align:center;margin-top:8px;font-size:11px;color:#475569}footer{margin-top:20px;padding-top:8px;border-top:1px solid #e2e8f0;color:#64748b;font-size:10px;text-align:right}</style>";

    /// <summary>
    /// The .po-line-v2 grid defines four columns, matching the four spans in each line row and in
    /// the header row written by RenderDialogContent. Adding a cell to either one requires a
    /// matching column here.
    /// </summary>
    private static string DialogStyle()
        => @"<style>.purchase-order-dialog-v2{min-width:min(820px,86vw);display:flex;flex-direction:column;gap:12px}.po-head-v2{display:flex;justify-content:space-between;gap:14px;padding:14px;border:1px solid #b7e4d6;border-radius:14px;background:linear-gradient(135deg,#ecfdf5,#ffffff)}.po-meta-v2{display:grid;grid-template-columns:repeat(4,minmax(0,1fr));gap:8px}.po-meta-v2 div{padding:10px 12px;border:1px solid #dbe7e1;border-radius:12px;background:#f8fafc}.po-meta-v2 span{display:block;color:#64748b;font-size:11px;font-weight:900;text-transform:uppercase}.po-meta-v2 strong{display:block;margin-top:4px;color:#0f172a;font-size:16px}.po-lines-v2{display:grid;gap:6px}.po-line-v2{display:grid;grid-template-columns:minmax(260px,1fr) 90px 130px 130px;gap:10px;align-items:center;padding:10px 12px;border:1px solid #e2e8f0;border-radius:12px;background:#fff}.po-line-v2.head{background:#0f172a;color:#fff;font-size:11px;font-weight:900;text-transform:uppercase}.po-line-v2 small{display:block;margin-top:2px;color:#64748b;font-weight:800}</style>";

    #endregion
}
