/*
 * Client-side wrapper for the supplier, goods-received (GRN) and purchase-return HTTP endpoints.
 * Each public method builds a lambda that gets an authorized HttpClient from ApiClientHelper using
 * the injected factory and auth service, and then makes one request. It hands that lambda, with an
 * operation label, to ApiClientHelper.ExecuteAsync, which produces the ApiResult. Write calls pass
 * the response through EnsureSuccessOrThrowFriendlyAsync before reading any body. No state is kept
 * between calls, and every lambda asks for a client again.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class GrnApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<List<SupplierDto>>> GetSuppliersAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // If the response body is the JSON literal null, it becomes an empty list, so a
            // successful call never hands back a null list.
            var suppliers = await client.GetFromJsonAsync<List<SupplierDto>>("api/grn/suppliers", cancellationToken);
            return suppliers ?? [];
        }, "Suppliers");

    public Task<ApiResult<SupplierDto>> SaveSupplierAsync(SupplierUpsertDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.PostAsJsonAsync("api/grn/suppliers", request, cancellationToken);
            // The status check runs before deserialization, so the body is read as a SupplierDto
            // only after the check returns. The result can still be null if the body is JSON null.
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<SupplierDto>(cancellationToken);
        }, "Save supplier");

    public Task<ApiResult<bool>> DeleteSupplierAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.DeleteAsync($"api/grn/suppliers/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // The response body is ignored here; true only means the status check passed.
            return true;
        }, "Delete supplier");

    public Task<ApiResult<List<GrnListDto>>> GetGrnsAsync(GrnFilterDto filter, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // Status, search and take are always sent, and a null Status or Search goes out as an
            // empty value. The optional filters are appended only when set. For example, Status
            // null, Search "a b", Take 50 and OutletId 3 give
            // status=&search=a%20b&take=50&outletId=3.
            var query = new List<string>
            {
                "status=" + Uri.EscapeDataString(filter.Status ?? string.Empty),
                "search=" + Uri.EscapeDataString(filter.Search ?? string.Empty),
                $"take={filter.Take}"
            };
            if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
            // Dates use the round-trip "O" format as given, with no conversion to UTC. They are
            // escaped because that text contains colons and may contain a plus sign.
            if (filter.FromDate.HasValue) query.Add("fromDate=" + Uri.EscapeDataString(filter.FromDate.Value.ToString("O")));
            if (filter.ToDate.HasValue) query.Add("toDate=" + Uri.EscapeDataString(filter.ToDate.Value.ToString("O")));

            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var grns = await client.GetFromJsonAsync<List<GrnListDto>>("api/grn?" + string.Join('&', query), cancellationToken);
            return grns ?? [];
        }, "GRN list");

    public Task<ApiResult<GrnDetailDto>> GetGrnAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // There is no fallback here: a JSON null body comes back as null inside the result.
            return await client.GetFromJsonAsync<GrnDetailDto>($"api/grn/{id}", cancellationToken);
        }, "GRN detail");

    public Task<ApiResult<List<PurchaseReturnDto>>> GetPurchaseReturnsAsync(PurchaseReturnFilterDto filter, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // Follows the same pattern as the GRN list, but with no status parameter and with an
            // optional supplierId.
            var query = new List<string>
            {
                "search=" + Uri.EscapeDataString(filter.Search ?? string.Empty),
                $"take={filter.Take}"
            };
            if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
            if (filter.SupplierId.HasValue) query.Add($"supplierId={filter.SupplierId.Value}");
            if (filter.FromDate.HasValue) query.Add("fromDate=" + Uri.EscapeDataString(filter.FromDate.Value.ToString("O")));
            if (filter.ToDate.HasValue) query.Add("toDate=" + Uri.EscapeDataString(filter.ToDate.Value.ToString("O")));

            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var returns = await client.GetFromJsonAsync<List<PurchaseReturnDto>>("api/grn/purchase-returns?" + string.Join('&', query), cancellationToken);
            return returns ?? [];
        }, "Purchase returns");

    public Task<ApiResult<PurchaseReturnDto>> GetPurchaseReturnAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            return await client.GetFromJsonAsync<PurchaseReturnDto>($"api/grn/purchase-returns/{id}", cancellationToken);
        }, "Purchase return detail");

    /// <summary>
    /// Saving a draft and completing differ only in the path segment. Both post the same
    /// GrnUpsertDto through PostGrnAsync, to api/grn/draft and api/grn/complete respectively.
    /// </summary>
    public Task<ApiResult<GrnDetailDto>> SaveDraftAsync(GrnUpsertDto request, CancellationToken cancellationToken = default)
        => PostGrnAsync("draft", request, "Save GRN draft", cancellationToken);

    public Task<ApiResult<GrnDetailDto>> CompleteAsync(GrnUpsertDto request, CancellationToken cancellationToken = default)
        => PostGrnAsync("complete", request, "Complete GRN", cancellationToken);

    public Task<ApiResult<PurchaseReturnDto>> CreatePurchaseReturnAsync(PurchaseReturnCreateDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // Creation posts to the singular purchase-return path, while the two reads above use
            // purchase-returns.
            var response = await client.PostAsJsonAsync("api/grn/purchase-return", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<PurchaseReturnDto>(cancellationToken);
        }, "Purchase return");

    /// <summary>
    /// action is appended verbatim after api/grn/, so it must be a single path segment the server
    /// routes. operation is only the label passed to ExecuteAsync for that call.
    /// </summary>
    private Task<ApiResult<GrnDetailDto>> PostGrnAsync(string action, GrnUpsertDto request, string operation, CancellationToken cancellationToken)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.PostAsJsonAsync("api/grn/" + action, request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<GrnDetailDto>(cancellationToken);
        }, operation);
}
