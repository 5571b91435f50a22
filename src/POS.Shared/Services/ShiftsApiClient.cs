/*
 * Wraps the shift endpoints: current shift, history, a single shift, open and close. Each call
 * creates a fresh authorized client and runs inside ApiClientHelper.ExecuteAsync with a label for
 * its ApiResult. Reads use GetFromJsonAsync. Open and close POST a request DTO, pass the response
 * to EnsureSuccessOrThrowFriendlyAsync, and then deserialize the returned summary.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class ShiftsApiClient(
    IHttpClientFactory httpClientFactory,
    IClientAuthService authService)
{
    /// <summary>
    /// The outlet goes in the query string. A JSON null body, for example when no shift is open,
    /// reaches ExecuteAsync as null.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> GetCurrentAsync(int outletId, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<ShiftSummaryDto>($"api/shifts/current?outletId={outletId}", cancellationToken),
            "Shift summary");
    }

    /// <summary>
    /// take is sent unchanged with no client-side bound. GetHistoryAsync(3) requests
    /// api/shifts/history?outletId=3&amp;take=50, and a null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<ShiftSummaryDto>>> GetHistoryAsync(int outletId, int take = 50, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<List<ShiftSummaryDto>>(
                $"api/shifts/history?outletId={outletId}&take={take}",
                cancellationToken) ?? [],
            "Shift history");
    }

    /// <summary>
    /// The id goes in the path, unlike the outlet-based reads, which use the query string.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<ShiftSummaryDto>($"api/shifts/{id}", cancellationToken),
            "Shift detail");
    }

    /// <summary>
    /// The request DTO is serialized as the JSON body; the summary is read only after the success
    /// check.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> OpenAsync(OpenShiftDto request, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsJsonAsync("api/shifts/open", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ShiftSummaryDto>(cancellationToken);
        }, "Open shift");
    }

    /// <summary>
    /// Follows the same POST, check, then read order as OpenAsync, using the close route.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> CloseAsync(CloseShiftDto request, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsJsonAsync("api/shifts/close", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ShiftSummaryDto>(cancellationToken);
        }, "Close shift");
    }
}
