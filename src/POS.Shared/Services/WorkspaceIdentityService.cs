/*
 * Holds the current client and outlet display names in memory and raises Changed only when a value
 * actually changes, so subscribers can refresh headers. Inputs are trimmed, and null or blank
 * values fall back to "Workspace" and "Outlet not selected". Each setter compares the normalized
 * value with the stored one using ordinal comparison and returns early when they match, so
 * repeated calls fire no event. SetIdentity updates both names and fires at most once.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class WorkspaceIdentityService
{
    /// <summary>
    /// These starting values equal the Normalize fallbacks, so setting null at start raises no
    /// event.
    /// </summary>
    private string _clientName = "Workspace";
    private string _outletName = "Outlet not selected";

    public event Action? Changed;

    public string ClientName => _clientName;
    public string OutletName => _outletName;
    /// <summary>
    /// The placeholder test ignores case, unlike the ordinal change checks. Client "Cafe" with
    /// outlet "Main" gives "Cafe / Main"; with no outlet set it gives "Cafe".
    /// </summary>
    public string Label =>
        string.IsNullOrWhiteSpace(_outletName) || string.Equals(_outletName, "Outlet not selected", StringComparison.OrdinalIgnoreCase)
            ? _clientName
            : $"{_clientName} / {_outletName}";

    public void SetClient(string? clientName)
    {
        var normalized = Normalize(clientName, "Workspace");
        // Ordinal comparison means "cafe" replacing "Cafe" counts as a change and fires the event.
        if (string.Equals(_clientName, normalized, StringComparison.Ordinal))
        {
            return;
        }

        _clientName = normalized;
        Changed?.Invoke();
    }

    /// <summary>
    /// Prefers ClientName, then LegalName; a null profile or two blank names resets the client to
    /// "Workspace".
    /// </summary>
    public void SetClient(ClientTaxProfileDto? taxProfile)
    {
        SetClient(!string.IsNullOrWhiteSpace(taxProfile?.ClientName)
            ? taxProfile.ClientName
            : !string.IsNullOrWhiteSpace(taxProfile?.LegalName)
                ? taxProfile.LegalName
                : null);
    }

    public void SetOutlet(string? outletName)
    {
        var normalized = Normalize(outletName, "Outlet not selected");
        if (string.Equals(_outletName, normalized, StringComparison.Ordinal))
        {
            return;
        }

        _outletName = normalized;
        Changed?.Invoke();
    }

    public void SetIdentity(string? clientName, string? outletName)
    {
        var normalizedClient = Normalize(clientName, "Workspace");
        var normalizedOutlet = Normalize(outletName, "Outlet not selected");
        // Both names must match to skip, so changing either one updates both fields and raises a
        // single event.
        if (string.Equals(_clientName, normalizedClient, StringComparison.Ordinal)
            && string.Equals(_outletName, normalizedOutlet, StringComparison.Ordinal))
        {
            return;
        }

        _clientName = normalizedClient;
        _outletName = normalizedOutlet;
        Changed?.Invoke();
    }

    private static string Normalize(string? value, string fallback)
    {
        // Trim runs only on non-blank input, and whitespace-only text is replaced by the fallback.
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }
}
