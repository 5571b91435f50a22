/*
 * Sends an outlet sync code to api/captain-sync without authentication and returns the server's
 * result inside an ApiResult labelled "Captain sync".
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class CaptainSyncApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public CaptainSyncApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public Task<ApiResult<CaptainSyncResultDto>> ValidateAsync(CaptainSyncRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await _httpClientFactory.CreatePosApiClient().PostAsJsonAsync("api/captain-sync", request, cancellationToken);
            // The message passed here is the fallback EnsureSuccessOrThrowFriendlyAsync receives
            // for a rejected sync code.
            await response.EnsureSuccessOrThrowFriendlyAsync("Invalid outlet sync code.");
            return await response.Content.ReadFromJsonAsync<CaptainSyncResultDto>(cancellationToken);
        }, "Captain sync");
}
