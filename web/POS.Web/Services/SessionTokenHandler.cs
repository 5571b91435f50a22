using System.Net.Http.Headers;
using POS.Shared.Services;

namespace POS.Web.Services;

/// <summary>
/// Sends the circuit's session token with each call of the host's plain HttpClient, as the API clients send it.
/// </summary>
public sealed class SessionTokenHandler(IClientAuthService authService, HttpMessageHandler innerHandler) : DelegatingHandler(innerHandler)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await authService.GetSessionTokenAsync();
        request.Headers.Authorization = string.IsNullOrWhiteSpace(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        return await base.SendAsync(request, cancellationToken);
    }
}
