/*
 * Holds each outlet's numbering for invoices and KOTs: a prefix, an optional date token, the next
 * number and zero padding for each, plus one reset frequency shared by both. The read model adds
 * the outlet name and code and two preview strings. Its default previews match the default
 * settings: INV with number 1 padded to 6 digits gives INV-000001, and KOT with 1 padded to 4
 * gives KOT-0001. SeriesTokenDto carries a single token string.
 */
namespace POS.Shared.Dtos;

public class InvoiceSeriesSettingsDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string OutletCode { get; set; } = string.Empty;
    public string InvoicePrefix { get; set; } = "INV";
    public string InvoiceDateToken { get; set; } = string.Empty;
    public long NextInvoiceNumber { get; set; } = 1;
    public int InvoicePadding { get; set; } = 6;
    public string KotPrefix { get; set; } = "KOT";
    public string KotDateToken { get; set; } = string.Empty;
    public long NextKotNumber { get; set; } = 1;
    public int KotPadding { get; set; } = 4;
    public string ResetFrequency { get; set; } = "Never";
    public bool IsActive { get; set; } = true;
    public string InvoicePreview { get; set; } = "INV-000001";
    public string KotPreview { get; set; } = "KOT-0001";
}

public class InvoiceSeriesSettingsUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string InvoicePrefix { get; set; } = "INV";
    public string InvoiceDateToken { get; set; } = string.Empty;
    public long NextInvoiceNumber { get; set; } = 1;
    public int InvoicePadding { get; set; } = 6;
    public string KotPrefix { get; set; } = "KOT";
    public string KotDateToken { get; set; } = string.Empty;
    public long NextKotNumber { get; set; } = 1;
    public int KotPadding { get; set; } = 4;
    public string ResetFrequency { get; set; } = "Never";
    public bool IsActive { get; set; } = true;
}

public class SeriesTokenDto
{
    public string Token { get; set; } = string.Empty;
}
