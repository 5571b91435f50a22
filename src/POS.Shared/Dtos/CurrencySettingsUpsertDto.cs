/*
 * Reads the currency code, symbol and name; saving sends only the code, which defaults to INR.
 */
namespace POS.Shared.Dtos;

public class CurrencySettingsDto
{
    public string CurrencyCode { get; set; } = "INR";
    public string CurrencySymbol { get; set; } = string.Empty;
    public string CurrencyName { get; set; } = string.Empty;
}

public class CurrencySettingsUpsertDto
{
    public string CurrencyCode { get; set; } = "INR";
}
