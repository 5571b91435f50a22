/*
 * Client for dine-in table orders and the queue of external digital orders. It lists tables and
 * external orders, issues KOT tokens, opens, saves and closes a table's order, and accepts,
 * rejects or marks ready external orders. Each call creates a fresh authorized client and runs
 * inside ApiClientHelper.ExecuteAsync with a label. Table codes are URL-escaped into the path, and
 * an optional outlet id is appended as a query only when it is positive. Writes pass the response
 * to EnsureSuccessOrThrowFriendlyAsync before reading the returned TableOrderDto.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class TableOrdersApiClient(
    IHttpClientFactory httpClientFactory,
    IClientAuthService authService)
{
    /// <summary>
    /// A JSON null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<DiningTableDto>>> GetTablesAsync(CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<List<DiningTableDto>>("api/table-orders", cancellationToken)
            ?? [],
            "Table view");
    }

    /// <summary>
    /// A null, empty or whitespace status sends no status filter. A status of " new " with take 200
    /// requests api/table-orders/external?take=200&amp;status=new.
    /// </summary>
    public Task<ApiResult<List<DigitalOrderQueueItemDto>>> GetExternalOrdersAsync(string? status = "", int take = 200, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            // take is always present, so the query after '?' is never empty and the '&' join needs
            // no special case.
            var filters = new List<string> { $"take={take}" };
            if (!string.IsNullOrWhiteSpace(status))
            {
                filters.Add("status=" + Uri.EscapeDataString(status.Trim()));
            }

            return await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<List<DigitalOrderQueueItemDto>>(
                "api/table-orders/external?" + string.Join('&', filters),
                cancellationToken) ?? [];
        }, "Digital orders");
    }

    /// <summary>
    /// This is a POST, not a GET, with the outlet id in the path and no body.
    /// </summary>
    public Task<ApiResult<string>> GetNextKotTokenAsync(int outletId, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/kot-token/{outletId}", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            var dto = await response.Content.ReadFromJsonAsync<SeriesTokenDto>(cancellationToken);
            // A missing body or token gives an empty string, so a successful result can still
            // carry "" and callers must check for it.
            return dto?.Token ?? string.Empty;
        }, "KOT token");
    }

    /// <summary>
    /// The table code is escaped, so "T 1" is sent as T%201.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> OpenAsync(string tableCode, int? outletId = null, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            // A null, zero or negative outlet id adds nothing; 5 adds "?outletId=5".
            var route = outletId.HasValue && outletId.Value > 0 ? $"?outletId={outletId.Value}" : string.Empty;
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/{Uri.EscapeDataString(tableCode)}/open{route}", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Table order");
    }

    /// <summary>
    /// The body is sent with PUT to the table's own route, and the outlet query is appended right
    /// after the escaped code.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> SaveAsync(string tableCode, UpsertTableOrderDto request, int? outletId = null, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var route = outletId.HasValue && outletId.Value > 0 ? $"?outletId={outletId.Value}" : string.Empty;
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PutAsJsonAsync("api/table-orders/" + Uri.EscapeDataString(tableCode) + route, request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Table order save");
    }

    /// <summary>
    /// This overload identifies the digital order by table code; the int overload below uses a
    /// different route keyed by order id.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> AcceptExternalAsync(string tableCode, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/{Uri.EscapeDataString(tableCode)}/accept-external", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Digital order accept");
    }

    /// <summary>
    /// Goes through api/table-orders/external/{orderId}/accept instead of the table-code route.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> AcceptExternalAsync(int orderId, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/external/{orderId}/accept", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Digital order accept");
    }

    /// <summary>
    /// The reject counterpart to the table-code accept, with the same path shape.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> RejectExternalAsync(string tableCode, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/{Uri.EscapeDataString(tableCode)}/reject-external", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Digital order reject");
    }

    /// <summary>
    /// The reject counterpart to the order-id accept.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> RejectExternalAsync(int orderId, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/external/{orderId}/reject", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Digital order reject");
    }

    /// <summary>
    /// Only an order-id form exists for marking food ready.
    /// </summary>
    public Task<ApiResult<TableOrderDto>> MarkExternalFoodReadyAsync(int orderId, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/external/{orderId}/food-ready", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
        }, "Kitchen food ready");
    }

    /// <summary>
    /// Returns a fixed true once the success check returns; the response body is ignored.
    /// </summary>
    public Task<ApiResult<bool>> CloseAsync(string tableCode, int? outletId = null, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var route = outletId.HasValue && outletId.Value > 0 ? $"?outletId={outletId.Value}" : string.Empty;
            var response = await httpClientFactory.CreateAuthorizedClientAsync(authService)
                .PostAsync($"api/table-orders/{Uri.EscapeDataString(tableCode)}/close{route}", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // Callers receive no updated table state from this call.
            return true;
        }, "Table close");
    }
}
