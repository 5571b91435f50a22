/*
 * Holds the currency used to display amounts, chosen from a fixed table of five currencies with
 * INR as the default. LoadAsync reads the stored choice through OwnerAdminApiClient, and SaveAsync
 * writes a new one. Both map the code through Normalize, so Current is always one of the table's
 * entries and Format always has a symbol to use.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class CurrencyDisplayService
{
    /// <summary>
    /// Keys are matched ignoring case, so "usd" finds the USD entry.
    /// </summary>
    private static readonly Dictionary<string, CurrencySettingsDto> SupportedCurrencies = new(StringComparer.OrdinalIgnoreCase)
    {
        ["INR"] = new() { CurrencyCode = "INR", CurrencySymbol = "₹", CurrencyName = "Indian Rupee" },
        ["USD"] = new() { CurrencyCode = "USD", CurrencySymbol = "$", CurrencyName = "US Dollar" },
        ["EUR"] = new() { CurrencyCode = "EUR", CurrencySymbol = "€", CurrencyName = "Euro" },
        ["GBP"] = new() { CurrencyCode = "GBP", CurrencySymbol = "£", CurrencyName = "British Pound" },
        ["AED"] = new() { CurrencyCode = "AED", CurrencySymbol = "د.إ", CurrencyName = "UAE Dirham" }
    };

    private readonly OwnerAdminApiClient _ownerAdminApiClient;
    /// <summary>
    /// Starts as INR and stays so until LoadAsync or a successful SaveAsync replaces it.
    /// </summary>
    private CurrencySettingsDto _settings;

    public CurrencyDisplayService(OwnerAdminApiClient ownerAdminApiClient)
    {
        _ownerAdminApiClient = ownerAdminApiClient;
        _settings = SupportedCurrencies["INR"];
    }

    public IReadOnlyCollection<CurrencySettingsDto> Options => SupportedCurrencies.Values;
    public CurrencySettingsDto Current => _settings;

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        var result = await _ownerAdminApiClient.GetCurrencySettingsAsync(cancellationToken);
        // A result with no Data, or with an unknown code, gives Normalize nothing it can match, so
        // it resets the setting to INR.
        _settings = Normalize(result.Data?.CurrencyCode);
    }

    public async Task SaveAsync(string currencyCode, CancellationToken cancellationToken = default)
    {
        var result = await _ownerAdminApiClient.SaveCurrencySettingsAsync(new CurrencySettingsUpsertDto
        {
            CurrencyCode = currencyCode
        }, cancellationToken);

        // A failed save returns early and keeps the current currency, unlike LoadAsync, which
        // falls back to INR.
        if (!result.IsSuccess)
        {
            return;
        }

        // The code the server returns is preferred, with the requested code as a fallback; either
        // one passes through Normalize.
        _settings = Normalize(result.Data?.CurrencyCode ?? currencyCode);
    }

    /// <summary>
    /// Invariant culture keeps the separators fixed: with USD, 1234.5 gives "$1,234.50" and -5
    /// gives "$-5.00".
    /// </summary>
    public string Format(decimal value)
        => $"{_settings.CurrencySymbol}{value.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)}";

    /// <summary>
    /// A null, blank or unlisted code returns the INR entry.
    /// </summary>
    private static CurrencySettingsDto Normalize(string? currencyCode)
    {
        if (string.IsNullOrWhiteSpace(currencyCode) || !SupportedCurrencies.TryGetValue(currencyCode, out var settings))
        {
            return SupportedCurrencies["INR"];
        }

        return settings;
    }
}
