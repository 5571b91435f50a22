/*
 * Lists, creates, updates and deletes categories through the authorized client. Only the list call
 * is wrapped in ApiResult. SaveAndReturnAsync and DeleteAsync let failures escape as exceptions,
 * so callers of those must catch them.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class CategoriesApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public CategoriesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<List<CategoryDto>>> GetAllAsync(int? clientId = null, int? outletId = null, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // Filters that are null, zero or negative are left out. clientId 3 with outletId null
            // gives "?clientId=3", 3 and 7 give "?clientId=3&outletId=7", and neither gives no
            // query string.
            var queryParts = new List<string>();
            if (clientId.HasValue && clientId.Value > 0)
            {
                queryParts.Add($"clientId={clientId.Value}");
            }
            if (outletId.HasValue && outletId.Value > 0)
            {
                queryParts.Add($"outletId={outletId.Value}");
            }
            var query = queryParts.Count == 0 ? string.Empty : "?" + string.Join("&", queryParts);
            // The await binds tighter than ??, so a JSON null body becomes an empty list.
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<CategoryDto>>($"api/categories{query}", cancellationToken) ?? new List<CategoryDto>();
        }, "Categories");

    /// <summary>
    /// Runs the same save and discards the returned category.
    /// </summary>
    public async Task SaveAsync(CategoryUpsertDto model, CancellationToken cancellationToken = default)
        => await SaveAndReturnAsync(model, cancellationToken);

    public async Task<CategoryDto> SaveAndReturnAsync(CategoryUpsertDto model, CancellationToken cancellationToken = default)
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);

        // Id 0 means a new category, created by POST to the collection; any other Id is updated by
        // PUT to its own URL.
        var response = model.Id == 0
            ? await client.PostAsJsonAsync("api/categories", model, cancellationToken)
            : await client.PutAsJsonAsync($"api/categories/{model.Id}", model, cancellationToken);
        // The client was awaited above, so the framework's methods ran without a status check, and
        // this call supplies it.
        await response.EnsureSuccessOrThrowFriendlyAsync();
        // A successful save whose body deserializes to null still throws, because callers of this
        // method expect the saved category back.
        return await response.Content.ReadFromJsonAsync<CategoryDto>(cancellationToken)
            ?? throw new InvalidOperationException("Category was saved, but the API did not return category details.");
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/categories/{id}", cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
    }
}
