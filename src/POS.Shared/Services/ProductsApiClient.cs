using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class ProductsApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public ProductsApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// Every filter is optional. A blank search and null or non-positive ids are left out, so 0
    /// means "no filter". For example, search " tea ", categoryId 3 and clientId 0 give
    /// "api/products?search=tea&amp;categoryId=3".
    /// </summary>
    public Task<ApiResult<List<ProductDto>>> GetAllAsync(string? search = null, int? categoryId = null, int? clientId = null, int? outletId = null, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var queryParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(search))
            {
                // The search text is trimmed and then escaped, so spaces, '&' or '=' in it cannot
                // split the query or add parameters.
                queryParts.Add("search=" + Uri.EscapeDataString(search.Trim()));
            }
            if (categoryId.HasValue && categoryId.Value > 0)
            {
                queryParts.Add($"categoryId={categoryId.Value}");
            }
            if (clientId.HasValue && clientId.Value > 0)
            {
                queryParts.Add($"clientId={clientId.Value}");
            }
            if (outletId.HasValue && outletId.Value > 0)
            {
                queryParts.Add($"outletId={outletId.Value}");
            }
            // With no filters, the bare path is used with no trailing '?'.
            var query = queryParts.Count == 0 ? string.Empty : "?" + string.Join("&", queryParts);
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<ProductDto>>($"api/products{query}", cancellationToken) ?? new List<ProductDto>();
        }, "Products");

    /// <summary>
    /// This and GetUomsAsync turn a JSON null body into an empty list, as GetAllAsync does.
    /// </summary>
    public Task<ApiResult<List<ProductVariantNameDto>>> GetVariantNamesAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<ProductVariantNameDto>>("api/products/variant-names", cancellationToken) ?? new List<ProductVariantNameDto>();
        }, "Product variant names");

    public Task<ApiResult<List<ProductUomDto>>> GetUomsAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<ProductUomDto>>("api/products/uoms", cancellationToken) ?? new List<ProductUomDto>();
        }, "Product units");

    public Task<ApiResult<ProductDto>> SaveAndReturnAsync(ProductUpsertDto model, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);

            // Id 0 marks a new product and is sent with POST. Any other Id updates that product
            // with PUT.
            var response = model.Id == 0
                ? await client.PostAsJsonAsync("api/products", model, cancellationToken)
                : await client.PutAsJsonAsync($"api/products/{model.Id}", model, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<ProductDto>(cancellationToken);
        }, "Product save");

    public Task<ApiResult<ProductBulkImportResultDto>> BulkImportAsync(ProductBulkImportRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/products/bulk-import", request, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<ProductBulkImportResultDto>(cancellationToken);
        }, "Product import save");

    /// <summary>
    /// Unlike the other methods, this one is not wrapped in ExecuteAsync. Whatever
    /// EnsureSuccessOrThrowFriendlyAsync raises on a failed status reaches the caller directly.
    /// </summary>
    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/products/{id}", cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
    }
}
