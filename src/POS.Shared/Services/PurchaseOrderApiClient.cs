/*
 * Calls the purchase-order HTTP endpoints. Each method builds a new authorized client from the
 * factory and auth service, then runs its request inside ApiClientHelper.ExecuteAsync with a short
 * label, so every result comes back as an ApiResult. Reads call GetFromJsonAsync directly. Writes
 * POST, pass the response to EnsureSuccessOrThrowFriendlyAsync, and only then read the body.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class PurchaseOrderApiClient(
    IHttpClientFactory httpClientFactory,
    IClientAuthService authService)
{
    public Task<ApiResult<List<PurchaseOrderDto>>> GetRecentAsync(CancellationToken cancellationToken = default)
    {
        // A JSON null body becomes an empty list rather than null.
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<List<PurchaseOrderDto>>("api/purchase-orders", cancellationToken)
            ?? [],
            "Purchase orders");
    }

    public Task<ApiResult<PurchaseOrderDto>> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        // Without a fallback here, a JSON null body gives ExecuteAsync a null DTO.
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<PurchaseOrderDto>($"api/purchase-orders/{id}", cancellationToken),
            "Purchase order");
    }

    public Task<ApiResult<PurchaseOrderDto>> CreateFromReorderAsync(PurchaseOrderCreateFromReorderDto request, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsJsonAsync("api/purchase-orders/from-reorder", request, cancellationToken);
            // This check runs before deserialization, so the DTO is only parsed after it returns.
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<PurchaseOrderDto>(cancellationToken);
        }, "Create purchase order");
    }

    public Task<ApiResult<bool>> CancelAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/purchase-orders/{id}/cancel", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // A fixed true marks completion; the response body is never read.
            return true;
        }, "Cancel purchase order");
    }
}
