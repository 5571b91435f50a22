/*
 * Signs in, fetches the current user and signs out against the POS API. Each call runs inside
 * ApiClientHelper.ExecuteAsync under its own label. None of them uses the authorized client: login
 * sends no token, and the other two attach the bearer token passed to them as an argument.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class AuthApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public AuthApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Uses the framework's HttpClient PostAsJsonAsync, which does not check the status, so a
    /// rejected login is handled here rather than thrown.
    /// </summary>
    public Task<ApiResult<LoginResultDto>> LoginAsync(LoginRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await _httpClientFactory.CreatePosApiClient().PostAsJsonAsync("api/auth/login", request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // The server's rejection body is read as a LoginResultDto so its message reaches
                // the caller; if that body deserializes to null, a generic failure result is used.
                return await response.Content.ReadFromJsonAsync<LoginResultDto>(cancellationToken) ?? new LoginResultDto { IsSuccess = false, Message = "Invalid user name or password." };
            }

            return await response.Content.ReadFromJsonAsync<LoginResultDto>(cancellationToken);
        }, "Login");

    public Task<ApiResult<AuthUserDto>> MeAsync(string? token = null, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = _httpClientFactory.CreatePosApiClient();
            // A null or blank token sends the request with no Authorization header.
            client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token);
            var response = await client.GetAsync("api/auth/me", cancellationToken);
            // A 401 is checked before EnsureSuccessOrThrowFriendlyAsync so it surfaces as an
            // UnauthorizedAccessException carrying a session-expired message.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Session expired. Please sign in again.");
            }

            await response.EnsureSuccessOrThrowFriendlyAsync();
            // A JSON null body yields an empty AuthUserDto instead of null.
            return await response.Content.ReadFromJsonAsync<AuthUserDto>(cancellationToken) ?? new AuthUserDto();
        }, "Current user");

    public Task<ApiResult<bool>> LogoutAsync(string? token = null, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = _httpClientFactory.CreatePosApiClient();
            client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token);
            // Null content sends a POST with no body.
            var response = await client.PostAsync("api/auth/logout", null, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            // This is reached only after the status check, so true means the server accepted the
            // logout.
            return true;
        }, "Logout");
}
