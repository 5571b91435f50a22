/*
 * Turns the page's loaded tax figures into two exports: a multi-block CSV text and a printable
 * HTML fragment. It also holds small formatting, matching and permission helpers for the rest of
 * the page. BuildCsv and BuildPrintHtml read the same totals (OutputTax, InputTax, NetTaxPayable
 * and the rest) and the same row collections, so both reflect whatever state the page holds at the
 * moment they are called. Text values pass through Csv for quoting or Html for encoding. Money is
 * written as plain two-decimal numbers in CSV and through CurrencyDisplay.Format in HTML. The two
 * outputs list their sections in different orders.
 */
using System.Text;
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// Builds one CRLF-separated string of titled blocks, each a title line, a header row and data
    /// rows, with a blank line between blocks. The blocks have different column counts, so the
    /// result is a stack of small tables rather than one rectangular sheet.
    /// </summary>
    private string BuildCsv()
    {
        // Fixed summary and GSTR-3B lines; the legal name falls back to the client name when it is
        // null, empty or whitespace. Numeric fields are left unquoted, and only text goes through
        // Csv. The array ends with the GST Split title and header so the split rows can follow
        // directly.
        var lines = new[]
        {
            "GST Summary",
            $"Legal Name,{Csv(string.IsNullOrWhiteSpace(_taxProfile.LegalName) ? _taxProfile.ClientName : _taxProfile.LegalName)}",
            $"GSTIN,{Csv(_taxProfile.Gstin)}",
            $"Period,{Csv(PeriodLabel)}",
            $"Taxable Sales,{OutputTaxable:0.00}",
            $"Output GST,{OutputTax:0.00}",
            $"Credit Note Taxable,{CreditNoteTaxable:0.00}",
            $"Credit Note GST,{CreditNoteTax:0.00}",
            $"Taxable Purchases,{InputTaxable:0.00}",
            $"Input GST,{InputTax:0.00}",
            $"Net GST,{NetTaxPayable:0.00}",
            string.Empty,
            "GSTR-3B Summary",
            "Nature,Taxable,Tax",
            $"Outward taxable supplies,{OutputTaxable:0.00},{OutputTax:0.00}",
            $"Less credit notes,{CreditNoteTaxable:0.00},{CreditNoteTax:0.00}",
            $"Eligible ITC from purchases,{InputTaxable:0.00},{InputTax:0.00}",
            $"Net GST payable or credit,{NetTaxable:0.00},{NetTaxPayable:0.00}",
            string.Empty,
            "GST Split",
            "Tax,Output,Input,Net"
        };

        // Net is derived per row rather than read from the row; for example, output 150.00 and
        // input 40.00 give 110.00, and a larger input gives a negative net.
        var taxLines = TaxRows.Select(row => string.Join(",", new[]
        {
            Csv(row.Label),
            row.OutputAmount.ToString("0.00"),
            row.InputAmount.ToString("0.00"),
            (row.OutputAmount - row.InputAmount).ToString("0.00")
        }));

        // Dates go through ToLocalTime before formatting, and a value of unspecified kind is
        // treated as UTC there, so the printed day can differ from the stored day near midnight.
        // The same conversion is used in every register below.
        var salesLines = SalesInvoices.Select(invoice => string.Join(",", new[]
        {
            Csv(invoice.InvoiceNumber),
            Csv(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy")),
            Csv(invoice.OutletName),
            Csv(invoice.GstDocumentType),
            Csv(invoice.GstSupplyType),
            Csv(invoice.CustomerGstin),
            Csv(invoice.PlaceOfSupply),
            invoice.SubTotal.ToString("0.00"),
            invoice.Tax.ToString("0.00"),
            invoice.GrandTotal.ToString("0.00")
        }));

        // Credit-note register rows carry the original invoice number; a null value becomes an
        // empty quoted field through Csv.
        var creditNoteLines = CreditNoteInvoices.Select(invoice => string.Join(",", new[]
        {
            Csv(invoice.InvoiceNumber),
            Csv(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy")),
            Csv(invoice.OriginalInvoiceNumber),
            Csv(invoice.CustomerGstin),
            Csv(invoice.PlaceOfSupply),
            invoice.SubTotal.ToString("0.00"),
            invoice.Tax.ToString("0.00"),
            invoice.GrandTotal.ToString("0.00")
        }));

        // Purchase register rows come from the GRN details, with TaxTotal as the GST column.
        var purchaseLines = _grnDetails.Select(grn => string.Join(",", new[]
        {
            Csv(grn.GrnNumber),
            Csv(grn.GrnDate.ToLocalTime().ToString("dd MMM yyyy")),
            Csv(grn.SupplierName),
            Csv(grn.SupplierGstin),
            grn.SubTotal.ToString("0.00"),
            grn.TaxTotal.ToString("0.00"),
            grn.GrandTotal.ToString("0.00")
        }));

        // Quantity uses the default ToString rather than the two-decimal format used for money.
        var hsnLines = HsnRows.Select(row => string.Join(",", new[]
        {
            Csv(row.HsnCode),
            row.Quantity.ToString(),
            row.Taxable.ToString("0.00"),
            row.Tax.ToString("0.00")
        }));

        // Local function shared by the five GSTR-1 blocks, which all use the same nine-column
        // header. Each call returns a lazy projection that runs only when string.Join enumerates
        // it.
        IEnumerable<string> ExportReturnRows(IEnumerable<ReturnRegisterRow> rows)
            => rows.Select(row => string.Join(",", new[]
            {
                Csv(row.DocumentNumber),
                Csv(row.DocumentDate.ToLocalTime().ToString("dd MMM yyyy")),
                Csv(row.DocumentType),
                Csv(row.PartyName),
                Csv(row.PartyGstin),
                Csv(row.PlaceOfSupply),
                row.Taxable.ToString("0.00"),
                row.Tax.ToString("0.00"),
                row.Total.ToString("0.00")
            }));

        // Columns follow the Bucket, Taxable, Quantity order of the header written for this block.
        var nilExemptLines = Gstr1NilExemptRows.Select(row => string.Join(",", new[]
        {
            Csv(row.Bucket),
            row.Taxable.ToString("0.00"),
            row.Quantity.ToString()
        }));

        // Inward supply rows; the tax column is labelled ITC in the header for this block.
        var inwardLines = Gstr2Rows.Select(row => string.Join(",", new[]
        {
            Csv(row.DocumentNumber),
            Csv(row.DocumentDate.ToLocalTime().ToString("dd MMM yyyy")),
            Csv(row.PartyName),
            Csv(row.PartyGstin),
            Csv(row.PlaceOfSupply),
            row.Taxable.ToString("0.00"),
            row.Tax.ToString("0.00"),
            row.Total.ToString("0.00")
        }));

        // Net is taken as stored on the VAT row, unlike the GST split where it is computed.
        var vatLines = VatRows.Select(row => string.Join(",", new[]
        {
            Csv(row.Label),
            row.Taxable.ToString("0.00"),
            row.Tax.ToString("0.00"),
            row.Net.ToString("0.00")
        }));

        // Every later block is prefixed with a blank line, a title and a header ending in CRLF,
        // then its rows. An empty collection therefore leaves the header followed by two blank
        // lines before the next title. The text has no trailing newline after the last purchase
        // row.
        return string.Join("\r\n", lines.Concat(taxLines))
            + "\r\n\r\nGSTR-1 Outward Supplies\r\nInvoice,Date,Type,Customer,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", ExportReturnRows(Gstr1Rows))
            + "\r\n\r\nGSTR-1 B2B\r\nInvoice,Date,Type,Customer,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", ExportReturnRows(Gstr1B2BRows))
            + "\r\n\r\nGSTR-1 B2C Large\r\nInvoice,Date,Type,Customer,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", ExportReturnRows(Gstr1B2CLRows))
            + "\r\n\r\nGSTR-1 B2C Small\r\nInvoice,Date,Type,Customer,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", ExportReturnRows(Gstr1B2CSRows))
            + "\r\n\r\nGSTR-1 Credit Debit Notes\r\nInvoice,Date,Type,Customer,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", ExportReturnRows(Gstr1CreditDebitNoteRows))
            + "\r\n\r\nGSTR-1 Nil Exempt Non-GST\r\nBucket,Taxable,Quantity\r\n"
            + string.Join("\r\n", nilExemptLines)
            + "\r\n\r\nGSTR-2A-2B Inward Supplies\r\nSupplier Invoice,Date,Supplier,Supplier GSTIN,Outlet,Taxable,ITC,Total\r\n"
            + string.Join("\r\n", inwardLines)
            + "\r\n\r\nVAT Legacy Summary\r\nDescription,Taxable,Tax,Net\r\n"
            + string.Join("\r\n", vatLines)
            + "\r\n\r\nHSN Summary\r\nHSN,Quantity,Taxable,GST\r\n"
            + string.Join("\r\n", hsnLines)
            + "\r\n\r\nSales Register\r\nInvoice,Date,Outlet,Document Type,Supply Type,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", salesLines)
            + "\r\n\r\nCredit Note Register\r\nCredit Note,Date,Original Invoice,Customer GSTIN,Place of Supply,Taxable,GST,Total\r\n"
            + string.Join("\r\n", creditNoteLines)
            + "\r\n\r\nPurchase Register\r\nGRN,Date,Supplier,Supplier GSTIN,Taxable,GST,Total\r\n"
            + string.Join("\r\n", purchaseLines);
    }

    /// <summary>
    /// Returns an HTML fragment rooted at a main element whose layout depends on the classes it
    /// names (section, grid, box, print-badge). Text cells are HTML-encoded. Counts and the
    /// nil-exempt quantity are appended as numbers without encoding.
    /// </summary>
    private string BuildPrintHtml()
    {
        var sb = new StringBuilder();
        // The header shows the period, the tax profile label and the net GST figure as a badge.
        sb.Append("<main class=\"shift-report-print\"><header><div><h1>GST Report</h1><p>")
            .Append(Html(PeriodLabel))
            .Append(" | ")
            .Append(Html(TaxProfileLabel))
            .Append("</p></div><div class=\"print-badge\">")
            .Append(Html(CurrencyDisplay.Format(NetTaxPayable)))
            .Append("</div></header>");
        // PrintBox encodes both label and value itself, so values passed here must not be encoded
        // first or they would be encoded twice. A blank GSTIN is shown as "-".
        sb.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(PrintBox("GSTIN", string.IsNullOrWhiteSpace(_taxProfile.Gstin) ? "-" : _taxProfile.Gstin))
            .Append(PrintBox("Taxable Sales", CurrencyDisplay.Format(OutputTaxable)))
            .Append(PrintBox("Output GST", CurrencyDisplay.Format(OutputTax)))
            .Append(PrintBox("Credit Note GST", CurrencyDisplay.Format(CreditNoteTax)))
            .Append(PrintBox("Taxable Purchases", CurrencyDisplay.Format(InputTaxable)))
            .Append(PrintBox("Input GST", CurrencyDisplay.Format(InputTax)))
            .Append(PrintBox("Net GST", CurrencyDisplay.Format(NetTaxPayable)))
            .Append("</div></section>");
        // Shows the same four GSTR-3B lines as the CSV, formatted as currency.
        sb.Append("<section class=\"section\"><h2>GSTR-3B Summary</h2><table><thead><tr><th>Nature</th><th>Taxable</th><th>Tax</th></tr></thead><tbody>")
            .Append("<tr><td>Outward taxable supplies</td><td>").Append(Html(CurrencyDisplay.Format(OutputTaxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(OutputTax))).Append("</td></tr>")
            .Append("<tr><td>Less credit notes</td><td>").Append(Html(CurrencyDisplay.Format(CreditNoteTaxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(CreditNoteTax))).Append("</td></tr>")
            .Append("<tr><td>Eligible ITC from purchases</td><td>").Append(Html(CurrencyDisplay.Format(InputTaxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(InputTax))).Append("</td></tr>")
            .Append("<tr><td>Net GST payable / credit</td><td>").Append(Html(CurrencyDisplay.Format(NetTaxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(NetTaxPayable))).Append("</td></tr>")
            .Append("</tbody></table></section>");
        // The printed GSTR-1 table omits the customer name and place of supply that the CSV
        // includes, leaving seven columns.
        sb.Append("<section class=\"section\"><h2>GSTR-1 Outward Supplies</h2><table><thead><tr><th>Invoice</th><th>Date</th><th>Type</th><th>Customer GSTIN</th><th>Taxable</th><th>GST</th><th>Total</th></tr></thead><tbody>");
        // DisplayOrDash replaces a blank GSTIN with "-" before encoding; the CSV instead writes an
        // empty quoted field.
        foreach (var row in Gstr1Rows)
            sb.Append("<tr><td>").Append(Html(row.DocumentNumber)).Append("</td><td>").Append(Html(row.DocumentDate.ToLocalTime().ToString("dd MMM yyyy"))).Append("</td><td>").Append(Html(row.DocumentType)).Append("</td><td>").Append(Html(DisplayOrDash(row.PartyGstin))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Taxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Tax))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Total))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // Bucket totals are summed here at render time rather than listed row by row. An empty
        // bucket prints a count of 0 and a formatted zero for both sums.
        sb.Append("<section class=\"section\"><h2>GSTR-1 Filing Buckets</h2><table><thead><tr><th>Bucket</th><th>Documents</th><th>Taxable</th><th>GST</th></tr></thead><tbody>")
            .Append("<tr><td>B2B</td><td>").Append(Gstr1B2BRows.Count).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2BRows.Sum(row => row.Taxable)))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2BRows.Sum(row => row.Tax)))).Append("</td></tr>")
            .Append("<tr><td>B2C Large</td><td>").Append(Gstr1B2CLRows.Count).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2CLRows.Sum(row => row.Taxable)))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2CLRows.Sum(row => row.Tax)))).Append("</td></tr>")
            .Append("<tr><td>B2C Small</td><td>").Append(Gstr1B2CSRows.Count).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2CSRows.Sum(row => row.Taxable)))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1B2CSRows.Sum(row => row.Tax)))).Append("</td></tr>")
            .Append("<tr><td>Credit Notes</td><td>").Append(Gstr1CreditDebitNoteRows.Count).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1CreditDebitNoteRows.Sum(row => row.Taxable)))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(Gstr1CreditDebitNoteRows.Sum(row => row.Tax)))).Append("</td></tr>")
            .Append("</tbody></table></section>");
        // Nil, exempt and non-GST buckets are printed in the order Gstr1NilExemptRows yields them.
        sb.Append("<section class=\"section\"><h2>Nil / Exempt / Non-GST Supplies</h2><table><thead><tr><th>Bucket</th><th>Taxable</th><th>Quantity</th></tr></thead><tbody>");
        foreach (var row in Gstr1NilExemptRows)
            sb.Append("<tr><td>").Append(Html(row.Bucket)).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Taxable))).Append("</td><td>").Append(row.Quantity).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // Inward supply table; the Tax value of each row is shown under the ITC heading.
        sb.Append("<section class=\"section\"><h2>GSTR-2A / 2B Inward Supplies</h2><table><thead><tr><th>Supplier Invoice</th><th>Date</th><th>Supplier</th><th>GSTIN</th><th>Taxable</th><th>ITC</th><th>Total</th></tr></thead><tbody>");
        foreach (var row in Gstr2Rows)
            sb.Append("<tr><td>").Append(Html(row.DocumentNumber)).Append("</td><td>").Append(Html(row.DocumentDate.ToLocalTime().ToString("dd MMM yyyy"))).Append("</td><td>").Append(Html(row.PartyName)).Append("</td><td>").Append(Html(DisplayOrDash(row.PartyGstin))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Taxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Tax))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Total))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // VAT rows print the stored Net, as the CSV does.
        sb.Append("<section class=\"section\"><h2>VAT / Legacy Tax Summary</h2><table><thead><tr><th>Description</th><th>Taxable</th><th>Tax</th><th>Net</th></tr></thead><tbody>");
        foreach (var row in VatRows)
            sb.Append("<tr><td>").Append(Html(row.Label)).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Taxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Tax))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Net))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // Net per tax row is recomputed as output minus input, matching the CSV split.
        sb.Append("<section class=\"section\"><h2>GST Split</h2><table><thead><tr><th>Tax</th><th>Output</th><th>Input</th><th>Net</th></tr></thead><tbody>");
        foreach (var row in TaxRows)
            sb.Append("<tr><td>").Append(Html(row.Label)).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.OutputAmount))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.InputAmount))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.OutputAmount - row.InputAmount))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // The quantity is converted with default ToString and encoded, while the money columns use
        // CurrencyDisplay.
        sb.Append("<section class=\"section\"><h2>HSN Summary</h2><table><thead><tr><th>HSN</th><th>Qty</th><th>Taxable</th><th>GST</th></tr></thead><tbody>");
        foreach (var row in HsnRows)
            sb.Append("<tr><td>").Append(Html(row.HsnCode)).Append("</td><td>").Append(Html(row.Quantity.ToString())).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Taxable))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(row.Tax))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // The printed sales register drops supply type and place of supply and shows a blank
        // customer GSTIN as "-".
        sb.Append("<section class=\"section\"><h2>Sales Register</h2><table><thead><tr><th>Invoice</th><th>Date</th><th>Outlet</th><th>Type</th><th>Customer GSTIN</th><th>Taxable</th><th>GST</th><th>Total</th></tr></thead><tbody>");
        foreach (var invoice in SalesInvoices)
            sb.Append("<tr><td>").Append(Html(invoice.InvoiceNumber)).Append("</td><td>").Append(Html(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy"))).Append("</td><td>").Append(Html(invoice.OutletName)).Append("</td><td>").Append(Html(invoice.GstDocumentType)).Append("</td><td>").Append(Html(DisplayOrDash(invoice.CustomerGstin))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.SubTotal))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.Tax))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.GrandTotal))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // A missing original invoice number is shown as "-".
        sb.Append("<section class=\"section\"><h2>Credit Note Register</h2><table><thead><tr><th>Credit Note</th><th>Date</th><th>Original Invoice</th><th>Customer GSTIN</th><th>Taxable</th><th>GST</th><th>Total</th></tr></thead><tbody>");
        foreach (var invoice in CreditNoteInvoices)
            sb.Append("<tr><td>").Append(Html(invoice.InvoiceNumber)).Append("</td><td>").Append(Html(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy"))).Append("</td><td>").Append(Html(DisplayOrDash(invoice.OriginalInvoiceNumber))).Append("</td><td>").Append(Html(DisplayOrDash(invoice.CustomerGstin))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.SubTotal))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.Tax))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(invoice.GrandTotal))).Append("</td></tr>");
        sb.Append("</tbody></table></section>");
        // Purchase rows come from the same GRN details as the CSV purchase register.
        sb.Append("<section class=\"section\"><h2>Purchase Register</h2><table><thead><tr><th>GRN</th><th>Date</th><th>Supplier</th><th>GSTIN</th><th>Taxable</th><th>GST</th><th>Total</th></tr></thead><tbody>");
        foreach (var grn in _grnDetails)
            sb.Append("<tr><td>").Append(Html(grn.GrnNumber)).Append("</td><td>").Append(Html(grn.GrnDate.ToLocalTime().ToString("dd MMM yyyy"))).Append("</td><td>").Append(Html(grn.SupplierName)).Append("</td><td>").Append(Html(DisplayOrDash(grn.SupplierGstin))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(grn.SubTotal))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(grn.TaxTotal))).Append("</td><td>").Append(Html(CurrencyDisplay.Format(grn.GrandTotal))).Append("</td></tr>");
        // The footer timestamp comes from the local clock when the HTML is built, not from the
        // report period.
        sb.Append("</tbody></table></section><footer>Printed ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }

    /// <summary>
    /// A missing start reads "Start" and a missing end reads "Today". With only an end date set,
    /// the label is "Start to " followed by that date in dd MMM yyyy form.
    /// </summary>
    private string PeriodLabel => $"{DateLabel(_fromDate, "Start")} to {DateLabel(_toDate, "Today")}";

    /// <summary>
    /// Every text piece is encoded here, so callers pass raw strings.
    /// </summary>
    private static string PrintBox(string label, string value)
        => "<div class=\"box\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";

    /// <summary>
    /// Always wraps the value in quotes and doubles any inner quote, so A"B becomes "A""B". Null
    /// becomes an empty quoted field, so commas and line breaks in values stay inside one field.
    /// </summary>
    private static string Csv(string? value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Treats null as empty so callers need no null checks before encoding.
    /// </summary>
    private static string Html(string? value) => System.Net.WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Formats with the current culture's month names; a null date yields the caller's fallback
    /// text.
    /// </summary>
    private static string DateLabel(DateTime? value, string fallback)
        => value?.ToString("dd MMM yyyy") ?? fallback;

    /// <summary>
    /// Null, empty or whitespace-only values all become "-"; any other value is returned unchanged,
    /// untrimmed.
    /// </summary>
    private static string DisplayOrDash(string? value)
        => string.IsNullOrWhiteSpace(value) ? "-" : value;

    /// <summary>
    /// Trims both sides and compares ordinally ignoring case, so null, "" and "  " are all equal to
    /// each other.
    /// </summary>
    private static bool SameText(string? left, string? right)
        => string.Equals((left ?? string.Empty).Trim(), (right ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Compares after normalization, so "inv-001", "INV 001" and "INV/001" count as the same
    /// number.
    /// </summary>
    private static bool SameDocumentNumber(string? left, string? right)
        => string.Equals(NormalizeDocumentNumber(left), NormalizeDocumentNumber(right), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Keeps only letters and digits and upper-cases them with the invariant culture. Separators,
    /// spaces and punctuation are dropped, and null gives an empty string.
    /// </summary>
    private static string NormalizeDocumentNumber(string? value)
        => new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

    /// <summary>
    /// Only the exact, case-sensitive strings "Matched" and "Difference" get their own classes; any
    /// other status, including unexpected text, gets the missing class.
    /// </summary>
    private static string ReconcileStatusClass(string status) => status switch
        {
            "Matched" => "tax-status-ok",
            "Difference" => "tax-status-difference",
            _ => "tax-status-missing"
        };

    /// <summary>
    /// Returns "active" only for the tab equal to _activeTab, and an empty class string for the
    /// others.
    /// </summary>
    private string TaxTabClass(string tab)
        => _activeTab == tab ? "active" : string.Empty;

    /// <summary>
    /// Grants access if any of three checks passes, tried in order; the first match returns true
    /// without checking the rest.
    /// </summary>
    private bool HasPermission(string permission)
    {
        // A "permission" claim grants access when its value is "*" or equals the requested name
        // ignoring case.
        if (_currentUser.HasClaim(claim => claim.Type == "permission"
            && (claim.Value == "*" || string.Equals(claim.Value, permission, StringComparison.OrdinalIgnoreCase))))
            return true;
        // The OWNER and SuperAdmin roles pass every permission check.
        if (_currentUser.IsInRole("OWNER") || _currentUser.IsInRole("SuperAdmin"))
            return true;
        // Last check: a user_type claim equal to SuperAdmin, ignoring case. A missing claim yields
        // null and so false.
        return string.Equals(_currentUser.FindFirst("user_type")?.Value, "SuperAdmin", StringComparison.OrdinalIgnoreCase);
    }
}
