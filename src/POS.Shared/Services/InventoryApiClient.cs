/*
 * Client-side wrapper for the inventory endpoints: four report reads, a filtered stock ledger, an
 * audit log and three write operations. Every method gets an authorized HttpClient from
 * ApiClientHelper inside a lambda and passes that lambda, with a label, to
 * ApiClientHelper.ExecuteAsync, which builds the ApiResult. Report reads replace a JSON null body
 * with a newly constructed DTO, and list reads replace it with an empty list. Writes run
 * EnsureSuccessOrThrowFriendlyAsync on the response and then return true without reading the body.
 * Calls share no state beyond the injected factory and auth service.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class InventoryApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<InventoryOverviewDto>> GetOverviewAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // A JSON null body is swapped for a default-constructed overview, so the caller gets
            // an object rather than null. The three report methods below do the same with their
            // own DTO types.
            return await client.GetFromJsonAsync<InventoryOverviewDto>("api/inventory", cancellationToken)
                   ?? new InventoryOverviewDto();
        }, "Inventory");

    public Task<ApiResult<InventoryValuationDto>> GetValuationAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            return await client.GetFromJsonAsync<InventoryValuationDto>("api/inventory/valuation", cancellationToken)
                   ?? new InventoryValuationDto();
        }, "Inventory valuation");

    public Task<ApiResult<InventoryAgeingReportDto>> GetAgeingAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            return await client.GetFromJsonAsync<InventoryAgeingReportDto>("api/inventory/ageing", cancellationToken)
                   ?? new InventoryAgeingReportDto();
        }, "Inventory ageing");

    public Task<ApiResult<InventoryReorderReportDto>> GetReorderSuggestionsAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            return await client.GetFromJsonAsync<InventoryReorderReportDto>("api/inventory/reorder", cancellationToken)
                   ?? new InventoryReorderReportDto();
        }, "Reorder suggestions");

    public Task<ApiResult<List<StockLedgerLineDto>>> GetLedgerAsync(StockLedgerFilterDto filter, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // productId and take are always sent, and the variant, outlet and date filters are
            // appended only when they have values. For example, ProductId 7, Take 200 and OutletId
            // 2 give productId=7&take=200&outletId=2.
            var query = new List<string>
            {
                $"productId={filter.ProductId}",
                $"take={filter.Take}"
            };
            if (filter.ProductVariantId.HasValue) query.Add($"productVariantId={filter.ProductVariantId.Value}");
            if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
            // Unlike the GRN and invoice clients, ledger dates are converted to UTC before "O"
            // formatting, so the server gets the same instant whatever the caller's local offset.
            // The text is escaped because of its colons.
            if (filter.FromDate.HasValue) query.Add("fromDate=" + Uri.EscapeDataString(filter.FromDate.Value.ToUniversalTime().ToString("O")));
            if (filter.ToDate.HasValue) query.Add("toDate=" + Uri.EscapeDataString(filter.ToDate.Value.ToUniversalTime().ToString("O")));

            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var lines = await client.GetFromJsonAsync<List<StockLedgerLineDto>>(
                "api/inventory/ledger?" + string.Join('&', query),
                cancellationToken);
            return lines ?? [];
        }, "Stock ledger");

    /// <summary>
    /// take defaults to 100 and is sent unchanged in the query string, with no range check on this
    /// side.
    /// </summary>
    public Task<ApiResult<List<InventoryAuditLogDto>>> GetAuditAsync(int take = 100, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // A null-coalescing fallback on the awaited call means a JSON null body yields an
            // empty list.
            return await client.GetFromJsonAsync<List<InventoryAuditLogDto>>(
                       $"api/inventory/audit?take={take}",
                       cancellationToken)
                   ?? [];
        }, "Inventory audit");

    public Task<ApiResult<bool>> AdjustStockAsync(InventoryAdjustmentDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.PostAsJsonAsync("api/inventory/adjust", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // true means only that the status check passed, since the response body is never read.
            return true;
        }, "Stock adjustment");

    public Task<ApiResult<bool>> MapTaxAsync(InventoryTaxMappingDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.PostAsJsonAsync("api/inventory/tax-map", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Inventory tax mapping");

    public Task<ApiResult<bool>> SetAvailabilityAsync(InventoryAvailabilityDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // Same post-then-check pattern as the adjustment and tax-mapping calls, differing only
            // in path and payload type.
            var response = await client.PostAsJsonAsync("api/inventory/availability", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Inventory availability");
}
