/*
 * Declares the private, immutable row shapes this partial page uses for its tax report tables; as
 * positional records they get init-only properties and value equality.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// Quantity is a whole-number count, while amounts use decimal so that sums avoid binary
    /// floating-point rounding.
    /// </summary>
    private sealed record HsnSummaryRow(string HsnCode, int Quantity, decimal Taxable, decimal Tax);
    private sealed record ReturnRegisterRow(string DocumentNumber, DateTime DocumentDate, string DocumentType, string PartyName, string PartyGstin, string PlaceOfSupply, decimal Taxable, decimal Tax, decimal Total);
    private sealed record VatSummaryRow(string Label, decimal Taxable, decimal Tax, decimal Net);
    private sealed record NilExemptRow(string Bucket, decimal Taxable, int Quantity);
    private sealed record Gstr2bPortalRow(string SupplierName, string SupplierGstin, string InvoiceNumber, DateTime InvoiceDate, decimal Taxable, decimal Tax, decimal Total);
    /// <summary>
    /// Puts the portal and GRN tax amounts side by side, with Status as free text.
    /// </summary>
    private sealed record Gstr2bMatchRow(string SupplierName, string SupplierGstin, string InvoiceNumber, decimal PortalTax, decimal GrnTax, string Status);
    private sealed record ComplianceIssueRow(string Area, string Document, string Message, string Action);

}
