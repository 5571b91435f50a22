/*
 * Holds receipt header and footer settings: business name, address, phone, the tax number and its
 * label, footer text, flags for which details to show, and the default paper profile. By default
 * the label is GSTIN, the paper is Thermal80 and all five show flags are on.
 */
namespace POS.Shared.Dtos;

public class ReceiptTemplateSettingsDto
{
    public string BusinessName { get; set; } = "ZippiBill";
    public string AddressLine1 { get; set; } = string.Empty;
    public string AddressLine2 { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string TaxNumberLabel { get; set; } = "GSTIN";
    public string TaxNumber { get; set; } = string.Empty;
    public string FooterText { get; set; } = "Thank you, visit again.";
    public bool ShowOutletName { get; set; } = true;
    public bool ShowCustomerName { get; set; } = true;
    public bool ShowServiceMode { get; set; } = true;
    public bool ShowPaymentDetails { get; set; } = true;
    public bool ShowReprintLabel { get; set; } = true;
    public string DefaultPaperProfile { get; set; } = "Thermal80";
}
