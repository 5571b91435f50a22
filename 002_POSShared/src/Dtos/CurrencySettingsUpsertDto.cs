namespace POS.Shared.Dtos;

public class CurrencySettingsUpsertDto
{
    public string CurrencyCode { get; set; } = "INR";
}
