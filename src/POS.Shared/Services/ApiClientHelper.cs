/*
 * Creates POS API clients with a bearer token, and turns exceptions from API calls into ApiResult
 * values. EnsureSuccessOrThrowFriendlyAsync turns a failed response into a BusinessRuleException
 * built from problem details. ExecuteAsync catches that exception and returns Failure with a title
 * from BuildFriendlyTitle. Network and timeout errors become Unavailable instead. Exception types
 * that are not listed pass through to the caller.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;

namespace POS.Shared.Services;

internal static class ApiClientHelper
{
    public static async Task<HttpClient> CreateAuthorizedClientAsync(this IHttpClientFactory factory, IClientAuthService authService)
    {
        var client = factory.CreatePosApiClient();
        var token = await authService.GetSessionTokenAsync();
        // An empty or whitespace token sends no Authorization header.
        client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
            ? null
            : new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static async Task<ApiResult<T>> ExecuteAsync<T>(Func<Task<T>> action, string featureName)
    {
        try
        {
            var result = await action();
            return ApiResult<T>.Success(result);
        }
        catch (HttpRequestException ex)
        {
            var title = BuildFriendlyTitle(featureName, unavailable: true);
            // A status code means the API answered with an error, while no status means the
            // connection itself failed.
            var message = ex.StatusCode.HasValue
                ? $"{featureName} request failed with API status {(int)ex.StatusCode.Value} ({ex.StatusCode})."
                : $"{featureName} is unavailable because the POS API is not reachable.";
            return ApiResult<T>.Unavailable(message, title);
        }
        catch (Exceptions.BusinessRuleException ex)
        {
            // A "Validation message" title becomes null so only the message is shown. Any other
            // missing title falls back to the friendly title.
            var title = string.Equals(ex.Title, "Validation message", StringComparison.OrdinalIgnoreCase)
                ? null
                : ex.Title ?? BuildFriendlyTitle(featureName);
            return ApiResult<T>.Failure(ex.Message, title);
        }
        catch (UnauthorizedAccessException ex)
        {
            return ApiResult<T>.Failure(ex.Message, "Unauthorized");
        }
        catch (InvalidOperationException ex)
        {
            return ApiResult<T>.Failure(ex.Message, BuildFriendlyTitle(featureName));
        }
        catch (JsonException)
        {
            return ApiResult<T>.Failure($"{featureName} returned an empty or invalid response. Please refresh and try again.", BuildFriendlyTitle(featureName));
        }
        catch (TaskCanceledException)
        {
            return ApiResult<T>.Unavailable($"{featureName} is unavailable because the POS API request timed out.", BuildFriendlyTitle(featureName, unavailable: true));
        }
    }

    internal static async Task EnsureSuccessOrThrowFriendlyAsync(this HttpResponseMessage response, string? fallbackMessage = null)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        ApiProblemDetails? problem = null;

        try
        {
            // A body that is empty or not JSON is ignored, so the message falls back below.
            problem = await response.Content.ReadFromJsonAsync<ApiProblemDetails>();
        }
        catch
        {
        }

        // The message uses the first of Detail, Title, the fallback, and the status text. For
        // example, a 404 with no body and no fallback gives "Request failed with API status 404
        // (NotFound)."
        var message = problem?.Detail ?? problem?.Title ?? fallbackMessage ??
            $"Request failed with API status {(int)response.StatusCode} ({response.StatusCode}).";

        throw new POS.Shared.Exceptions.BusinessRuleException(message, problem?.Title);
    }

    private static string BuildFriendlyTitle(string featureName, bool unavailable = false)
    {
        var normalized = featureName.Trim();
        if (normalized.EndsWith(" save", StringComparison.OrdinalIgnoreCase))
        {
            // Removing the five characters of " save" turns "Customer save" into "Cannot save
            // customer", or "Cannot reach customer" when unavailable.
            return (unavailable ? "Cannot reach" : "Cannot save") + " " + normalized[..^5].Trim().ToLowerInvariant();
        }

        if (normalized.EndsWith(" delete", StringComparison.OrdinalIgnoreCase))
        {
            // "Item delete" gives "Cannot delete item" whether or not the API is unavailable.
            return "Cannot delete " + normalized[..^7].Trim().ToLowerInvariant();
        }

        if (normalized.StartsWith("Open ", StringComparison.OrdinalIgnoreCase))
        {
            // "Open shift" becomes "Cannot open shift".
            return "Cannot " + normalized.ToLowerInvariant();
        }

        if (normalized.StartsWith("Close ", StringComparison.OrdinalIgnoreCase))
        {
            return "Cannot " + normalized.ToLowerInvariant();
        }

        if (normalized.StartsWith("Create ", StringComparison.OrdinalIgnoreCase))
        {
            return "Cannot " + normalized.ToLowerInvariant();
        }

        if (normalized.StartsWith("Retry ", StringComparison.OrdinalIgnoreCase))
        {
            return "Cannot " + normalized.ToLowerInvariant();
        }

        // Any other name, such as "Menu", gives "Menu unavailable" or "Cannot load menu".
        return unavailable ? normalized + " unavailable" : "Cannot load " + normalized.ToLowerInvariant();
    }
}
