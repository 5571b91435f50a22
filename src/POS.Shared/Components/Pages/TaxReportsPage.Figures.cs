/*
 * Turns the loaded invoice details, goods-received details and imported GSTR-2B rows into the
 * totals, GST return registers and reconciliation rows shown on the tax reports page. Invoices are
 * split into sales and sales returns by the IsSalesReturn flag, and each group, plus purchases, is
 * summed into output, credit-note and input figures that net into a payable or credit amount.
 * Every member is a computed property, so it is re-evaluated on each access against whatever the
 * lists hold at render time. Sales, credit notes and purchases share the ReturnRegisterRow shape,
 * which lets the registers and the GSTR-2B matcher work on the same fields.
 */
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages
{
    public partial class TaxReportsPage : ComponentBase
    {
        private bool CanViewGstReports => HasPermission("gst.reports.view") || HasPermission("reports.tax.view") || HasPermission("reports.view");
        private bool CanExportGstReports => HasPermission("gst.reports.export");
        private bool CanReconcileGst => HasPermission("gst.reconcile");
        /// <summary>
        /// Holding reconcile permission also grants the purchase ITC view, even without the
        /// purchase view permission.
        /// </summary>
        private bool CanViewPurchaseItc => HasPermission("gst.purchase.view") || CanReconcileGst;
        private bool GstEnabled => _taxProfile.IsGstRegistered;
        private string TaxProfileLabel => (string.IsNullOrWhiteSpace(_taxProfile.LegalName) ? _taxProfile.ClientName : _taxProfile.LegalName) + (string.IsNullOrWhiteSpace(_taxProfile.Gstin) ? string.Empty : " | GSTIN " + _taxProfile.Gstin);
        private List<InvoiceDetailDto> SalesInvoices => _invoiceDetails.Where(invoice => !invoice.IsSalesReturn).ToList();
        private List<InvoiceDetailDto> CreditNoteInvoices => _invoiceDetails.Where(invoice => invoice.IsSalesReturn).ToList();
        private decimal OutputTaxable => SalesInvoices.Sum(invoice => invoice.SubTotal);
        private decimal OutputTax => SalesInvoices.Sum(invoice => invoice.Tax);
        private decimal CreditNoteTaxable => CreditNoteInvoices.Sum(invoice => invoice.SubTotal);
        private decimal CreditNoteTax => CreditNoteInvoices.Sum(invoice => invoice.Tax);
        private decimal InputTaxable => _grnDetails.Sum(grn => grn.SubTotal);
        private decimal InputTax => _grnDetails.Sum(grn => grn.TaxTotal);
        /// <summary>
        /// Example: output tax 1800, sales-return tax 180 and input tax 900 give 720 payable; with
        /// input tax 2000 the result is -380, which the labels below show as input credit.
        /// </summary>
        private decimal NetTaxPayable => OutputTax - CreditNoteTax - InputTax;
        private decimal NetTaxable => OutputTaxable - CreditNoteTaxable - InputTaxable;
        /// <summary>
        /// A net of exactly zero counts as payable, not credit.
        /// </summary>
        private string NetPayableLabel => NetTaxPayable >= 0 ? "payable" : "input credit";
        private string NetPayableClass => NetTaxPayable >= 0 ? "payable" : "credit";
        private bool HasReportData => _invoiceDetails.Any() || _grnDetails.Any() || TaxRows.Any();
        private string ReadinessLabel => ComplianceIssues.Count == 0 ? "Ready" : "Review";
        private string ReadinessClass => ComplianceIssues.Count == 0 ? "tax-readiness-ok" : "tax-readiness-risk";

        private List<ReturnRegisterRow> Gstr1Rows => SalesInvoices
            .Select(invoice => new ReturnRegisterRow(invoice.InvoiceNumber, invoice.InvoiceDate, invoice.GstDocumentType, invoice.CustomerName, invoice.CustomerGstin, invoice.PlaceOfSupply, invoice.SubTotal, invoice.Tax, invoice.GrandTotal))
            .ToList();

        private List<ReturnRegisterRow> Gstr1B2BRows => Gstr1Rows.Where(row => !string.IsNullOrWhiteSpace(row.PartyGstin)).ToList();
        private List<ReturnRegisterRow> Gstr1B2CRows => Gstr1Rows.Where(row => string.IsNullOrWhiteSpace(row.PartyGstin)).ToList();
        /// <summary>
        /// Large unregistered sales must be inter-state and strictly above 250000, so a total of
        /// exactly 250000 stays in the small bucket.
        /// </summary>
        private List<ReturnRegisterRow> Gstr1B2CLRows => Gstr1B2CRows.Where(row => IsInterState(row.PlaceOfSupply) && row.Total > 250000m).ToList();
        /// <summary>
        /// Small unregistered sales are those whose document number does not appear among the large
        /// rows, so another row sharing a large row's number is excluded too.
        /// </summary>
        private List<ReturnRegisterRow> Gstr1B2CSRows => Gstr1B2CRows.Where(row => !Gstr1B2CLRows.Any(large => large.DocumentNumber == row.DocumentNumber)).ToList();
        private List<ReturnRegisterRow> Gstr1CreditDebitNoteRows => CreditNoteInvoices.Select(invoice => new ReturnRegisterRow(invoice.InvoiceNumber, invoice.InvoiceDate, "Credit Note", invoice.CustomerName, invoice.CustomerGstin, invoice.PlaceOfSupply, invoice.SubTotal, invoice.Tax, invoice.GrandTotal)).ToList();
        /// <summary>
        /// An item line counts as nil or exempt when its rate or tax amount is zero or below, or
        /// its GST type is flagged by IsNilExemptOrNonGst; lines are grouped by TaxBucket, and each
        /// group's line totals and quantities are summed, then sorted by bucket name.
        /// </summary>
        private List<NilExemptRow> Gstr1NilExemptRows => SalesInvoices
            .SelectMany(invoice => invoice.Items.Select(item => new { invoice, item }))
            .Where(row => row.item.TaxRate <= 0 || row.item.TaxAmount <= 0 || IsNilExemptOrNonGst(row.item.GstType))
            .GroupBy(row => TaxBucket(row.item.GstType, row.item.TaxRate, row.item.TaxAmount))
            .Select(group => new NilExemptRow(group.Key, group.Sum(row => row.item.LineTotal), group.Sum(row => row.item.Quantity)))
            .OrderBy(row => row.Bucket)
            .ToList();

        /// <summary>
        /// Uses the supplier invoice number and date when present, falling back to the GRN number
        /// and date, and puts the outlet name in the place-of-supply slot.
        /// </summary>
        private List<ReturnRegisterRow> Gstr2Rows => _grnDetails
            .Select(grn => new ReturnRegisterRow(string.IsNullOrWhiteSpace(grn.SupplierInvoiceNumber) ? grn.GrnNumber : grn.SupplierInvoiceNumber, grn.SupplierInvoiceDate ?? grn.GrnDate, "Purchase", grn.SupplierName, grn.SupplierGstin, grn.OutletName, grn.SubTotal, grn.TaxTotal, grn.GrandTotal))
            .ToList();

        /// <summary>
        /// The last column is signed so returns and input subtract; the net row equals the sum of
        /// the three signed values above it.
        /// </summary>
        private List<VatSummaryRow> VatRows =>
        [
            new("Output VAT / GST", OutputTaxable, OutputTax, OutputTax),
            new("Less sales returns", CreditNoteTaxable, CreditNoteTax, -CreditNoteTax),
            new("Input VAT / GST", InputTaxable, InputTax, -InputTax),
            new("Net payable / credit", NetTaxable, NetTaxPayable, NetTaxPayable)
        ];

        private List<Gstr2bMatchRow> Gstr2bMatches
        {
            get
            {
                return _gstr2bRows
                    .Select(portal =>
                    {
                        // The first purchase row with the same supplier GSTIN and document number
                        // is taken, so duplicates beyond it are ignored.
                        var grn = Gstr2Rows.FirstOrDefault(row =>
                            SameText(row.PartyGstin, portal.SupplierGstin) &&
                            SameDocumentNumber(row.DocumentNumber, portal.InvoiceNumber));

                        if (grn == null)
                        {
                            // With no matching purchase, the books tax is reported as 0.
                            return new Gstr2bMatchRow(portal.SupplierName, portal.SupplierGstin, portal.InvoiceNumber, portal.Tax, 0, "Missing");
                        }

                        var difference = Math.Abs(grn.Tax - portal.Tax);
                        // Differences of up to 1 still match: portal 1000 against books 1000.80 is
                        // Matched, against 1001.50 is Difference.
                        return new Gstr2bMatchRow(portal.SupplierName, portal.SupplierGstin, portal.InvoiceNumber, portal.Tax, grn.Tax, difference <= 1 ? "Matched" : "Difference");
                    })
                    .OrderBy(row => row.Status == "Missing" ? 0 : row.Status == "Difference" ? 1 : 2)
                    .ThenBy(row => row.SupplierName)
                    .ToList();
            }
        }
    }
}
