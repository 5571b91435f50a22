/*
 * Builds the tax report page: it totals output GST from sales and credit notes against input GST
 * from goods receipts per tax label, groups sales by HSN code, and reads a GSTR-2B portal JSON
 * file into per-supplier invoice rows. The JSON is searched depth first by WalkGstr2b, which
 * carries supplier and document context down to nested entries, and ParseGstr2bRows merges what it
 * emits. TaxRows and HsnRows are recomputed on every read from the loaded detail lists. TaxBar
 * draws a proportional bar for one amount.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

namespace POS.Shared.Components.Pages;

[Route("/reports/tax")]
[Authorize]
[Layout(typeof(Layout.PosMainLayout))]
public partial class TaxReportsPage : ComponentBase
{
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private GrnApiClient GrnApiClient { get; set; } = default!;
    [Inject] private InvoicesApiClient InvoicesApiClient { get; set; } = default!;

    /// <summary>
    /// The default range runs from the first day of the current month to today.
    /// </summary>
    private DateTime? _fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime? _toDate = DateTime.Today;
    private List<InvoiceDetailDto> _invoiceDetails = new();
    private List<GrnDetailDto> _grnDetails = new();
    private List<Gstr2bPortalRow> _gstr2bRows = new();
    private ClientTaxProfileDto _taxProfile = new();
    private ClaimsPrincipal _currentUser = new(new ClaimsIdentity());
    private string _activeTab = SummaryTab;

    /// <summary>
    /// Holds one tax label with separate output (sales) and input (purchase) amounts, so the two
    /// sides can be summed in one grouping.
    /// </summary>
    private sealed record TaxRow(string Label, decimal OutputAmount, decimal InputAmount)
    {
        /// <summary>
        /// Places the amount in the output column when output is true and in the input column
        /// otherwise, with zero in the other column.
        /// </summary>
        public static TaxRow Create(string label, decimal amount, bool output)
        {
            return output
                ? new TaxRow(label, amount, 0m)
                : new TaxRow(label, 0m, amount);
        }
    }

    /// <summary>
    /// Rows with no invoice number and no positive amount are dropped. The rest are merged per
    /// supplier GSTIN and normalized invoice number. A merged row keeps the first supplier name and
    /// the first non-blank invoice number, or "Unnumbered" if there is none. It keeps the latest
    /// date, so a DateTime.MinValue from a failed parse loses to any parsed date, and it sums the
    /// amounts.
    /// </summary>
    private static List<Gstr2bPortalRow> ParseGstr2bRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        var rows = new List<Gstr2bPortalRow>();
        WalkGstr2b(document.RootElement, rows, null);

        return rows
            .Where(row => !string.IsNullOrWhiteSpace(row.InvoiceNumber) || row.Tax > 0 || row.Taxable > 0)
            .GroupBy(row => new { row.SupplierGstin, InvoiceNumber = NormalizeDocumentNumber(row.InvoiceNumber) })
            .Select(group => new Gstr2bPortalRow(
                group.First().SupplierName,
                group.Key.SupplierGstin,
                group.FirstOrDefault(row => !string.IsNullOrWhiteSpace(row.InvoiceNumber))?.InvoiceNumber ?? "Unnumbered",
                group.Max(row => row.InvoiceDate),
                group.Sum(row => row.Taxable),
                group.Sum(row => row.Tax),
                group.Sum(row => row.Total)))
            .ToList();
    }

    /// <summary>
    /// Recurses through arrays and objects. Each object may update the inherited supplier name and
    /// GSTIN separately, so a blank field keeps the parent's value.
    /// </summary>
    private static void WalkGstr2b(
        JsonElement element,
        List<Gstr2bPortalRow> rows,
        SupplierContext? context)
    {
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in element.EnumerateArray())
            {
                WalkGstr2b(item, rows, context);
            }

            return;
        }

        if (element.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        var activeContext = context ?? new SupplierContext(string.Empty, string.Empty);
        var supplierGstin = FirstString(element, "ctin", "gstin", "stin", "supplier_gstin", "sup_gstin");
        var supplierName = FirstString(element, "trdnm", "tradeName", "supplier_name", "lgnm", "name");
        if (!string.IsNullOrWhiteSpace(supplierGstin) || !string.IsNullOrWhiteSpace(supplierName))
        {
            activeContext = new SupplierContext(
                string.IsNullOrWhiteSpace(supplierName) ? activeContext.Name : supplierName,
                string.IsNullOrWhiteSpace(supplierGstin) ? activeContext.Gstin : supplierGstin);
        }

        var invoiceNumber = FirstString(element, "inum", "inv_num", "invoiceNumber", "invoice_number", "nt_num");
        var taxable = FirstDecimal(element, "txval", "taxable_value", "taxableValue");
        // FirstDecimal adds every matching property, so an entry with camt 9 and samt 9 gives a
        // tax of 18.
        var tax = FirstDecimal(element, "iamt", "igst", "camt", "cgst", "samt", "sgst", "cess", "tax", "taxAmount");
        var total = FirstDecimal(element, "val", "invoice_value", "invoiceValue", "total");
        var rawDate = FirstString(element, "idt", "inv_dt", "invoiceDate", "invoice_date", "nt_dt");
        // Dates are read with Indian culture; text that cannot be parsed becomes
        // DateTime.MinValue.
        var date = DateTime.TryParse(rawDate, CultureInfo.GetCultureInfo("en-IN"), DateTimeStyles.None, out var parsedDate) ? parsedDate : DateTime.MinValue;

        if (!string.IsNullOrWhiteSpace(invoiceNumber))
        {
            // A note type of "C" flips the sign, so the credit note and all its nested entries
            // reduce the totals.
            var sign = string.Equals(FirstString(element, "ntty", "typ"), "C", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
            activeContext = activeContext with { InvoiceNumber = invoiceNumber, Sign = sign };
        }

        // An entry with an invoice number but no amounts still emits a zero row, and then its
        // children are walked. Their rows share that invoice number and are merged with it in
        // ParseGstr2bRows.
        if (!string.IsNullOrWhiteSpace(invoiceNumber) || taxable > 0 || tax > 0)
        {
            rows.Add(new Gstr2bPortalRow(
                activeContext.Name,
                activeContext.Gstin,
                activeContext.InvoiceNumber,
                date,
                taxable * activeContext.Sign,
                tax * activeContext.Sign,
                total * activeContext.Sign));

            // Item entries under a document that carries its own amounts repeat them.
            if (taxable > 0 || tax > 0)
            {
                // Stops the descent, so a document holding txval 100 and iamt 18 plus an item with
                // the same values counts once.
                return;
            }
        }

        foreach (var property in element.EnumerateObject())
        {
            WalkGstr2b(property.Value, rows, activeContext);
        }
    }

    /// <summary>
    /// Returns the value of the first listed name whose value is a string, number or boolean. Names
    /// whose value is an object, array or null are skipped.
    /// </summary>
    private static string FirstString(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (!TryFindProperty(element, name, out var value))
            {
                continue;
            }

            if (value.ValueKind == JsonValueKind.String)
            {
                return value.GetString() ?? string.Empty;
            }

            if (value.ValueKind is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
            {
                return value.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Unlike FirstString, this adds up every listed property it can parse. Strings are parsed with
    /// decimal.TryParse in the current culture, and values that fail to parse are ignored.
    /// </summary>
    private static decimal FirstDecimal(JsonElement element, params string[] names)
    {
        decimal total = 0m;
        foreach (var name in names)
        {
            if (!TryFindProperty(element, name, out var value))
            {
                continue;
            }

            if (value.ValueKind == JsonValueKind.Number && value.TryGetDecimal(out var parsed))
            {
                total += parsed;
            }
            else if (value.ValueKind == JsonValueKind.String
                     && decimal.TryParse(value.GetString(), out var parsedString))
            {
                total += parsedString;
            }
        }

        return total;
    }

    /// <summary>
    /// Does a case-insensitive linear scan and returns the first matching property. The caller must
    /// pass an object element, which WalkGstr2b checks before calling.
    /// </summary>
    private static bool TryFindProperty(JsonElement element, string name, out JsonElement value)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Credit-note tax is negated before splitting, so it reduces output tax under the same labels
    /// as sales. Purchase lines take their GST type from the receipt header. Rows are merged by
    /// label and sorted by label.
    /// </summary>
    private List<TaxRow> TaxRows
    {
        get
        {
            var sales = SalesInvoices
                .SelectMany(invoice => invoice.Items)
                .Where(item => item.TaxAmount > 0)
                .SelectMany(item => SplitTax(item.GstType, item.TaxRate, item.TaxAmount, output: true));

            var creditNotes = CreditNoteInvoices
                .SelectMany(invoice => invoice.Items)
                .Where(item => item.TaxAmount > 0)
                .SelectMany(item => SplitTax(item.GstType, item.TaxRate, -item.TaxAmount, output: true));

            var purchases = _grnDetails
                .SelectMany(grn => grn.Lines.SelectMany(line => SplitTax(grn.GstType, line.TaxRate, line.TaxAmount, output: false)));

            return sales
                .Concat(creditNotes)
                .Concat(purchases)
                .GroupBy(row => row.Label)
                .Select(group => new TaxRow(
                    group.Key,
                    group.Sum(row => row.OutputAmount),
                    group.Sum(row => row.InputAmount)))
                .OrderBy(row => row.Label)
                .ToList();
        }
    }

    /// <summary>
    /// IGST is checked first, so a type naming both IGST and CGST is reported as IGST. A type that
    /// is neither IGST nor CGST plus SGST, UGST or UTGST falls to a single "GST" label.
    /// </summary>
    private static IEnumerable<TaxRow> SplitTax(string? gstType, decimal rate, decimal amount, bool output)
    {
        if (amount == 0)
        {
            yield break;
        }

        // Works on the absolute amount and reapplies the sign, so negative credit-note amounts
        // split the same way as positive ones.
        var sign = amount < 0 ? -1 : 1;
        var absoluteAmount = Math.Abs(amount);
        var normalizedType = gstType ?? string.Empty;

        if (normalizedType.Contains("IGST", StringComparison.OrdinalIgnoreCase))
        {
            yield return TaxRow.Create($"IGST {rate:0.##}%", absoluteAmount * sign, output);
            yield break;
        }

        if (normalizedType.Contains("CGST", StringComparison.OrdinalIgnoreCase) &&
            (normalizedType.Contains("SGST", StringComparison.OrdinalIgnoreCase) ||
             normalizedType.Contains("UGST", StringComparison.OrdinalIgnoreCase) ||
             normalizedType.Contains("UTGST", StringComparison.OrdinalIgnoreCase)))
        {
            var halfRate = rate / 2m;
            // For example, 10.01 at 18% gives a half rate of 9, CGST Math.Round(5.005, 2) = 5.00
            // under the default to-even rounding, and SGST 10.01 - 5.00 = 5.01. The two halves
            // always add back to the exact amount.
            var cgstAmount = Math.Round(absoluteAmount / 2m, 2) * sign;
            var secondAmount = absoluteAmount * sign - cgstAmount;
            // UGST and UTGST types are both labelled "UTGST".
            var secondLabel = normalizedType.Contains("SGST", StringComparison.OrdinalIgnoreCase) ? "SGST" : "UTGST";
            yield return TaxRow.Create($"CGST {halfRate:0.##}%", cgstAmount, output);
            yield return TaxRow.Create($"{secondLabel} {halfRate:0.##}%", secondAmount, output);
            yield break;
        }

        yield return TaxRow.Create($"GST {rate:0.##}%", absoluteAmount * sign, output);
    }

    /// <summary>
    /// Items from sales-return invoices are negated, and items with a blank HSN code are grouped
    /// under "Unmapped".
    /// </summary>
    private List<HsnSummaryRow> HsnRows => _invoiceDetails
        .SelectMany(invoice => invoice.Items.Select(item => new
        {
            Item = item,
            Sign = invoice.IsSalesReturn ? -1 : 1
        }))
        .GroupBy(row => string.IsNullOrWhiteSpace(row.Item.HsnCode) ? "Unmapped" : row.Item.HsnCode)
        .Select(group => new HsnSummaryRow(
            group.Key,
            group.Sum(row => row.Item.Quantity * row.Sign),
            group.Sum(row => row.Item.LineTotal * row.Sign),
            group.Sum(row => row.Item.TaxAmount * row.Sign)))
        .OrderBy(row => row.HsnCode)
        .ToList();

    /// <summary>
    /// Each bar's width is its value as a whole percent of max, capped at 100. For example, 250
    /// against 1000 gives 25%. A non-positive max gives a width of zero.
    /// </summary>
    private RenderFragment TaxBar(string label, decimal value, decimal max, string color) => builder =>
    {
        var percent = max <= 0 ? 0 : Math.Min(100, Math.Round(value / max * 100, 0));
        // Fixed sequence numbers keep the element structure the same on every render, which lets
        // Blazor diff the output.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tax-bar-row");
        builder.OpenElement(2, "span");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tax-bar-track");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "style", $"width:{percent}%;background:{color}");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "strong");
        builder.AddContent(9, CurrencyDisplay.Format(value));
        builder.CloseElement();
        builder.CloseElement();
    };
}
