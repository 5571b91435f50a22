/*
 * Shows a purchase return in a dialog and lets the user print it or export it as CSV. PrintAsync
 * builds an HTML note and a plain-text summary from the PurchaseReturn parameter and sends both to
 * the print dispatch API. If dispatch fails, or its result asks for browser printing, the HTML
 * opens in a print window through JS interop. ExportCsvAsync builds a summary section and an item
 * section and passes them to a JS download helper. String values go through Html or Csv before
 * they are inserted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Net;
using System.Text;

namespace POS.Shared.Components.Dialogs;

public partial class PurchaseReturnDetailDialog
{
    /// <summary>
    /// Cascading dialog instance that Close uses to dismiss this dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    /// <summary>
    /// Starts as an empty DTO, so it is not null before the parent sets it; every builder below
    /// reads from it.
    /// </summary>
    [Parameter, EditorRequired] public PurchaseReturnDto PurchaseReturn { get; set; } = new();

    private void Close() => MudDialog.Close();
    private async Task PrintAsync()
    {
        // The HTML is built before dispatch, and the same return number serves as both the title
        // suffix and the job's reference number.
        var html = BuildPrintHtml();
        await DispatchOrPrintInBrowserAsync("Purchase Return", "Purchase Return " + PurchaseReturn.ReturnNumber, html, BuildTextSummary(), PurchaseReturn.ReturnNumber);
    }
    /// <summary>
    /// The file name comes from the sanitised return number, so "PR/001" becomes
    /// "PR-001-purchase-return.csv".
    /// </summary>
    private async Task ExportCsvAsync() =>
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", SafeFileName(PurchaseReturn.ReturnNumber) + "-purchase-return.csv", BuildCsv(), "text/csv;charset=utf-8");

    /// <summary>
    /// Builds a complete document with its own embedded stylesheet, so the markup carries its
    /// styling wherever it is rendered or printed.
    /// </summary>
    private string BuildPrintHtml()
    {
        var sb = new StringBuilder();
        sb.Append("<main class=\"purchase-doc-print\">")
          .Append(PrintDocumentStyle())
          .Append("<header class=\"doc-head\"><div><span class=\"eyebrow\">Purchasing</span><h1>Purchase Return Note</h1><p>")
          .Append(Html(PurchaseReturn.ReturnNumber)).Append(" | Against GRN ").Append(Html(PurchaseReturn.GrnNumber))
          .Append("</p><p>").Append(Html(PurchaseReturn.ReturnDate.ToString("dd MMM yyyy HH:mm"))).Append("</p></div>")
          .Append("<div class=\"doc-badge warning\">").Append(Html(PurchaseReturn.Reason)).Append("</div></header>");
        sb.Append("<section class=\"doc-grid\">");
        sb.Append(PrintBox("Outlet", PurchaseReturn.OutletName));
        sb.Append(PrintBox("Supplier", PurchaseReturn.SupplierName));
        sb.Append(PrintBox("GRN", PurchaseReturn.GrnNumber));
        sb.Append(PrintBox("Items", PurchaseReturn.ItemCount.ToString()));
        // Quantity is summed from the lines while Items uses the stored ItemCount, so lines of 3
        // and 2 show 5 here.
        sb.Append(PrintBox("Quantity", PurchaseReturn.Lines.Sum(line => line.QuantityReturned).ToString()));
        sb.Append(PrintBox("Return Amount", CurrencyDisplay.Format(PurchaseReturn.TotalAmount)));
        sb.Append("</section>");
        sb.Append("<section class=\"doc-section\"><h2>Returned Items</h2><table><thead><tr><th>Item</th><th>Qty Returned</th><th>Unit Cost</th><th>Total</th></tr></thead><tbody>");
        // One table row per line; the quantity is appended as a number, and only text and
        // formatted amounts are encoded.
        foreach (var line in PurchaseReturn.Lines)
        {
            sb.Append("<tr><td>").Append(Html(LineName(line))).Append("</td><td>").Append(line.QuantityReturned)
              .Append("</td><td>").Append(Html(CurrencyDisplay.Format(line.UnitCost))).Append("</td><td>")
              .Append(Html(CurrencyDisplay.Format(line.LineTotal))).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<section class=\"doc-total-section\"><div></div><table><tbody>")
          .Append("<tr><td>Total Quantity</td><td>").Append(PurchaseReturn.Lines.Sum(line => line.QuantityReturned)).Append("</td></tr>")
          .Append("<tr><td>Return Amount</td><td>").Append(Html(CurrencyDisplay.Format(PurchaseReturn.TotalAmount))).Append("</td></tr>")
          .Append("</tbody></table></section>");
        // The Notes section is added only when the notes contain non-whitespace text.
        if (!string.IsNullOrWhiteSpace(PurchaseReturn.Notes))
            sb.Append("<section class=\"doc-section\"><h2>Notes</h2><div class=\"note\">").Append(Html(PurchaseReturn.Notes)).Append("</div></section>");
        sb.Append(PrintSignatures("Prepared By", "Supplier Acknowledgement", "Authorized By"));
        // The footer stamps the local time at which the HTML is built, not the return date.
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }

    /// <summary>
    /// Summary amounts use a plain two-decimal format instead of CurrencyDisplay, so the values
    /// carry no currency symbol.
    /// </summary>
    private string BuildCsv()
    {
        (string Label, string Value)[] summary =
        {
            ("Return Number", PurchaseReturn.ReturnNumber),
            ("GRN", PurchaseReturn.GrnNumber),
            ("Outlet", PurchaseReturn.OutletName),
            ("Supplier", PurchaseReturn.SupplierName),
            ("Reason", PurchaseReturn.Reason),
            ("Return Date", PurchaseReturn.ReturnDate.ToString("dd MMM yyyy HH:mm")),
            ("Total Amount", PurchaseReturn.TotalAmount.ToString("0.00"))
        };
        // A header row is followed by one row per metric, joined with CRLF, and every label and
        // value is quoted by Csv.
        var summaryCsv = "Metric,Value\r\n" + string.Join("\r\n", summary.Select(row => Csv(row.Label) + "," + Csv(row.Value)));
        // In item rows the name is quoted, but quantity and amounts are written unquoted.
        var lines = PurchaseReturn.Lines.Select(line => string.Join(",", new[]
        {
            Csv(LineName(line)),
            line.QuantityReturned.ToString(),
            line.UnitCost.ToString("0.00"),
            line.LineTotal.ToString("0.00")
        }));
        // A blank line separates the two sections; with no lines, the output ends with the item
        // header row and a trailing CRLF.
        return summaryCsv + "\r\n\r\nItems\r\nItem,Qty,Unit Cost,Line Total\r\n" + string.Join("\r\n", lines);
    }

    /// <summary>
    /// Has three outcomes: dispatch failed, the server handled the print, or the browser must print
    /// it.
    /// </summary>
    private async Task DispatchOrPrintInBrowserAsync(string printType, string title, string html, string text, string referenceNumber)
    {
        var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
        {
            PrintType = printType,
            Title = title,
            HtmlContent = html,
            TextContent = text,
            ReferenceNumber = referenceNumber
        });
        if (!dispatch.IsSuccess || dispatch.Data is null)
        {
            // Uses the API's error message when there is one, and the generic fallback text
            // otherwise, before opening the browser print window.
            Snackbar.Add(dispatch.ErrorMessage ?? "Print dispatch is unavailable. Opening browser print fallback.", Severity.Warning);
            await PrintInBrowserAsync(title, html);
            return;
        }
        // The dispatch handled printing, so no window opens; the message is a warning when the
        // bridge is offline.
        if (!dispatch.Data.RequiresBrowserPrint)
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
            return;
        }
        // The dispatch message appears only if the print window actually opened; it is Info when
        // no route was returned and Success otherwise.
        if (await PrintInBrowserAsync(title, html))
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.Route is null ? Severity.Info : Severity.Success);
    }

    private async Task<bool> PrintInBrowserAsync(string title, string html)
    {
        // The JS helper returns false when the window cannot open, and both callers rely on that
        // result.
        var printed = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", title, html);
        if (!printed) Snackbar.Add("Browser blocked the print window. Allow popups and try again.", Severity.Warning);
        return printed;
    }

    /// <summary>
    /// Six newline-separated lines sent as the job's TextContent alongside the HTML.
    /// </summary>
    private string BuildTextSummary() =>
        string.Join(Environment.NewLine, new[]
        {
            "Purchase Return: " + PurchaseReturn.ReturnNumber,
            "GRN: " + PurchaseReturn.GrnNumber,
            "Supplier: " + PurchaseReturn.SupplierName,
            "Outlet: " + PurchaseReturn.OutletName,
            $"Qty: {PurchaseReturn.Lines.Sum(line => line.QuantityReturned)}",
            "Amount: " + CurrencyDisplay.Format(PurchaseReturn.TotalAmount)
        });

    /// <summary>
    /// "Widget" with variant "Large" becomes "Widget - Large"; a blank variant leaves just the
    /// product name.
    /// </summary>
    private static string LineName(PurchaseReturnLineDto line) =>
        string.IsNullOrWhiteSpace(line.VariantName) ? line.ProductName : line.ProductName + " - " + line.VariantName;

    /// <summary>
    /// Null becomes an empty string, so missing values render as blank instead of failing.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
    /// <summary>
    /// Wraps the value in quotes and doubles inner quotes, so He said "hi" becomes "He said
    /// ""hi""", and commas or line breaks stay inside one field.
    /// </summary>
    private static string Csv(string? value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    private static string SafeFileName(string value)
    {
        // Each character invalid in a file name on the current platform is replaced with '-', and
        // the others are kept.
        var invalid = Path.GetInvalidFileNameChars();
        return string.Concat(value.Select(ch => invalid.Contains(ch) ? '-' : ch));
    }
    /// <summary>
    /// Encodes both label and value, so callers can pass raw text.
    /// </summary>
    private static string PrintBox(string label, string value) => "<div class=\"doc-box\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";
    /// <summary>
    /// Three signature columns, each with an empty span styled as a rule line above the encoded
    /// caption.
    /// </summary>
    private static string PrintSignatures(string first, string second, string third) =>
        "<section class=\"doc-signatures\"><div><span></span><strong>" + Html(first) + "</strong></div><div><span></span><strong>" + Html(second) + "</strong></div><div><span></span><strong>" + Html(third) + "</strong></div></section>";

    /// <summary>
    /// Sets A4 pages with 10mm margins and three-column grids for the info boxes and signatures.
    /// </summary>
    private static string PrintDocumentStyle() =>
        "<style>@page{size:A4;margin:10mm}.purchase-doc-print{font-family:Arial,sans-serif;color:#0f172a;font-size:12px}.doc-head{display:flex;justify-content:space-between;gap:16px;align-items:flex-start;border-bottom:3px solid #ea580c;padding-bottom:12px;margin-bottom:12px}.doc-head h1{margin:2px 0;font-size:24px}.doc-head p{margin:2px 0;color:#475569}.eyebrow{color:#ea580c;font-size:11px;font-weight:800;text-transform:uppercase;letter-spacing:.04em}.doc-badge{padding:8px 14px;border-radius:999px;background:#fff7ed;color:#9a3412;font-weight:800;border:1px solid #fed7aa}.doc-grid{display:grid;grid-template-columns:repeat(3,1fr);gap:8px;margin-bottom:12px}.doc-box{border:1px solid #dbe5e1;border-radius:8px;padding:8px;background:#f8fafc}.doc-box span{display:block;color:#64748b;font-size:10px;font-weight:800;text-transform:uppercase}.doc-box strong{display:block;margin-top:4px;font-size:13px}.doc-section{margin-top:12px}.doc-section h2{font-size:14px;margin:0 0 6px;color:#ea580c}table{width:100%;border-collapse:collapse}th{background:#0f172a;color:white;text-align:left;font-size:10px;text-transform:uppercase;padding:7px}td{border:1px solid #e2e8f0;padding:7px;vertical-align:top}.doc-total-section{display:grid;grid-template-columns:1fr 260px;gap:12px;margin-top:12px}.doc-total-section table td:first-child{font-weight:800}.doc-total-section table tr:last-child td{background:#fff7ed;font-weight:900;color:#9a3412}.note{border:1px solid #fed7aa;background:#fff7ed;border-radius:8px;padding:10px;color:#9a3412}.doc-signatures{display:grid;grid-template-columns:repeat(3,1fr);gap:18px;margin-top:36px}.doc-signatures span{display:block;border-top:1px solid #334155;height:1px}.doc-signatures strong{display:block;text-align:center;margin-top:8px;font-size:11px;color:#475569}footer{margin-top:20px;padding-top:8px;border-top:1px solid #e2e8f0;color:#64748b;font-size:10px;text-align:right}</style>";
}
