/*
 * Fetches an outlet's digital menu and submits orders from it without authentication, using the
 * plain POS API client. Both calls run inside ApiClientHelper.ExecuteAsync. An optional table code
 * narrows the menu request.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class DigitalMenusApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public DigitalMenusApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public Task<ApiResult<DigitalMenuDto>> GetMenuAsync(int outletId, string? tableCode, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // The code is trimmed and escaped: " T 5 " becomes "?table=T%205", and a null or blank
            // code adds no query.
            var tableQuery = string.IsNullOrWhiteSpace(tableCode) ? string.Empty : "?table=" + Uri.EscapeDataString(tableCode.Trim());
            // CreatePosApiClient returns an HttpClient, so this is the framework's
            // GetFromJsonAsync, and its status handling does not pass through
            // EnsureSuccessOrThrowFriendlyAsync.
            var menu = await _httpClientFactory.CreatePosApiClient().GetFromJsonAsync<DigitalMenuDto>($"api/digital-menus/outlets/{outletId}{tableQuery}", cancellationToken);
            return menu ?? new DigitalMenuDto();
        }, "Digital menu");

    public Task<ApiResult<DigitalMenuOrderResultDto>> SubmitOrderAsync(int outletId, DigitalMenuOrderRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // This is the framework's PostAsJsonAsync, which does not check the status, so the
            // next line checks it before the body is read.
            var response = await _httpClientFactory.CreatePosApiClient().PostAsJsonAsync($"api/digital-menus/outlets/{outletId}/orders", request, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<DigitalMenuOrderResultDto>(cancellationToken);
        }, "Digital menu order");
}
