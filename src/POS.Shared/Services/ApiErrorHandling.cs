/*
 * Extension methods on Task<HttpClient> let a caller chain a request straight onto a client that
 * is still being created, as in CreateAuthorizedClientAsync(...).GetFromJsonAsync(...). Each
 * method awaits the client, sends the request and passes the response through
 * EnsureSuccessOrThrowFriendlyAsync before reading or returning it. Because they extend
 * Task<HttpClient> and not HttpClient, code that awaits the client first gets the framework's
 * HttpClient methods instead and must call EnsureSuccessOrThrowFriendlyAsync itself.
 * ApiProblemDetails is a plain shape with title, detail and status fields.
 */
using System.Net.Http.Json;

namespace POS.Shared.Services;

internal static class AuthorizedHttpClientTaskExtensions
{
    /// <summary>
    /// The body is read only after the status check, so a JSON null body is the only way this
    /// returns null.
    /// </summary>
    public static async Task<T?> GetFromJsonAsync<T>(this Task<HttpClient> clientTask, string requestUri, CancellationToken cancellationToken = default)
    {
        var client = await clientTask;
        var response = await client.GetAsync(requestUri, cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }

    /// <summary>
    /// The response comes back after the status check, so the caller can read its body without
    /// checking the status again.
    /// </summary>
    public static async Task<HttpResponseMessage> PostAsJsonAsync<TValue>(this Task<HttpClient> clientTask, string requestUri, TValue value, CancellationToken cancellationToken = default)
    {
        var client = await clientTask;
        var response = await client.PostAsJsonAsync(requestUri, value, cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
        return response;
    }

    public static async Task<HttpResponseMessage> PutAsJsonAsync<TValue>(this Task<HttpClient> clientTask, string requestUri, TValue value, CancellationToken cancellationToken = default)
    {
        var client = await clientTask;
        var response = await client.PutAsJsonAsync(requestUri, value, cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
        return response;
    }

    /// <summary>
    /// The result is the response after its status has been checked.
    /// </summary>
    public static async Task<HttpResponseMessage> DeleteAsync(this Task<HttpClient> clientTask, string requestUri, CancellationToken cancellationToken = default)
    {
        var client = await clientTask;
        var response = await client.DeleteAsync(requestUri, cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
        return response;
    }

    /// <summary>
    /// Same pattern as PostAsJsonAsync, but the caller supplies ready-made HttpContent instead of a
    /// value to serialize.
    /// </summary>
    public static async Task<HttpResponseMessage> PostAsync(this Task<HttpClient> clientTask, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        var client = await clientTask;
        var response = await client.PostAsync(requestUri, content, cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
        return response;
    }
}

/// <summary>
/// Every property is nullable, so a JSON body that lacks any of them still deserializes, leaving
/// that property null.
/// </summary>
internal sealed class ApiProblemDetails
{
    public string? Title { get; set; }
    public string? Detail { get; set; }
    public int? Status { get; set; }
}
