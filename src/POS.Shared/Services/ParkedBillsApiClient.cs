/*
 * Client for the parked-bills API under api/parked-bills: list by outlet, create, update and
 * delete by Guid id. Each call builds a fresh authorized HttpClient from the factory and auth
 * service and runs inside ApiClientHelper.ExecuteAsync with an operation label. Callers therefore
 * receive an ApiResult instead of handling HTTP responses or exceptions.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class ParkedBillsApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public ParkedBillsApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<List<ParkedBillDto>>> GetAllAsync(int outletId, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // GetFromJsonAsync throws on a non-success status, and a JSON null body becomes an
            // empty list rather than null.
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<ParkedBillDto>>($"api/parked-bills?outletId={outletId}", cancellationToken) ?? new List<ParkedBillDto>();
        }, "Parked bills");

    public Task<ApiResult<ParkedBillDto>> CreateAsync(UpsertParkedBillDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/parked-bills", request, cancellationToken);
            // A non-success status becomes an exception with a friendly message before the body is
            // read, so a bad response is never parsed as a bill.
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<ParkedBillDto>(cancellationToken);
        }, "Parked bill save");

    public Task<ApiResult<ParkedBillDto>> UpdateAsync(Guid id, UpsertParkedBillDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Update uses PUT to the bill's id path; create and update share the "Parked bill
            // save" label.
            var response = await client.PutAsJsonAsync($"api/parked-bills/{id}", request, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<ParkedBillDto>(cancellationToken);
        }, "Parked bill save");

    public Task<ApiResult<bool>> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // No body is read; the result is true once the status check passes.
            var response = await client.DeleteAsync($"api/parked-bills/{id}", cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return true;
        }, "Parked bill delete");
}
