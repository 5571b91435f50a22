/*
 * Turns a scanned pairing link (a custom scheme, host hub-pair, and a query with hub, session,
 * code and optional app and url) into an OutletHubPairingLink. TryParse checks the scheme and
 * host, reads the query through ParseQuery, trims the values and fills in defaults. It returns
 * false with a null link when a required part is missing or too short.
 */
namespace POS.Shared.Services;
public sealed record OutletHubPairingLink(
    string HubId,
    string LocalApiBaseUrl,
    string SessionId,
    string PairingCode,
    string AppCode);

public static class OutletHubPairingUri
{
    public static bool TryParse(string? value, out OutletHubPairingLink? link)
    {
        link = null;
        // Scheme and host are compared case-insensitively, and surrounding whitespace from a scan
        // is trimmed before parsing.
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri) ||
            !uri.Scheme.Equals("galdano", StringComparison.OrdinalIgnoreCase) ||
            !uri.Host.Equals("hub-pair", StringComparison.OrdinalIgnoreCase))
            return false;
        var values = ParseQuery(uri.Query);
        if (!values.TryGetValue("hub", out var hubId) || !values.TryGetValue("session", out var sessionId) || !values.TryGetValue("code", out var pairingCode))
            return false;
        // App and url are optional: a missing or blank app becomes CAPTAIN, and a missing or
        // unusable url becomes an empty string rather than a failure.
        values.TryGetValue("app", out var appCode);
        values.TryGetValue("url", out var localApiBaseUrl);
        hubId = hubId.Trim();
        localApiBaseUrl = NormalizeLocalApiBaseUrl(localApiBaseUrl);
        sessionId = sessionId.Trim();
        pairingCode = pairingCode.Trim();
        appCode = string.IsNullOrWhiteSpace(appCode) ? "CAPTAIN" : appCode.Trim().ToUpperInvariant();
        // Lengths are checked after trimming, so code=" 12 " becomes "12" and is rejected because
        // a pairing code needs at least four characters.
        if (hubId.Length == 0 || sessionId.Length == 0 || pairingCode.Length < 4)
            return false;
        link = new OutletHubPairingLink(hubId, localApiBaseUrl, sessionId, pairingCode, appCode);
        return true;
    }
    private static string NormalizeLocalApiBaseUrl(string? value)
    {
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps ||
            uri.IsLoopback)
            return string.Empty;
        return uri.ToString().EndsWith("/", StringComparison.Ordinal) ? uri.ToString() : uri + "/";
    }
    private static Dictionary<string, string> ParseQuery(string query)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Keys match case-insensitively, and a later duplicate key overwrites the earlier one.
        // Each item is split at its first "=", so "a=b=c" maps a to "b=c", and an item without "="
        // gets an empty value.
        foreach (var item in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = item.IndexOf('=');
            var key = Uri.UnescapeDataString(separator < 0 ? item : item[..separator]);
            var value = Uri.UnescapeDataString(separator < 0 ? string.Empty : item[(separator + 1)..]);
            if (key.Length > 0) values[key] = value;
        }
        return values;
    }
}
