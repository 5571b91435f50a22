/*
 * Lists, saves and deletes customers through the authorized client. Unlike categories, the save
 * runs inside ApiClientHelper.ExecuteAsync and returns an ApiResult. SaveAsync turns a failed
 * result back into an exception for callers that want one, and DeleteAsync throws on failure as
 * well.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class CustomersApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public CustomersApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<List<CustomerDto>>> GetAllAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<CustomerDto>>("api/customers", cancellationToken) ?? new List<CustomerDto>();
        }, "Customers");

    public async Task SaveAsync(CustomerUpsertDto model, CancellationToken cancellationToken = default)
    {
        // This reads IsSuccess only; any error state in the result is reported through the
        // exception below.
        var result = await SaveAndReturnAsync(model, cancellationToken);
        if (!result.IsSuccess)
        {
            // If the result has no ErrorMessage, a generic message is used instead.
            throw new InvalidOperationException(result.ErrorMessage ?? "Unable to save customer.");
        }
    }

    public Task<ApiResult<CustomerDto>> SaveAndReturnAsync(CustomerUpsertDto model, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);

            // Id 0 creates the customer with POST; any other Id updates it with PUT to its own
            // URL.
            var response = model.Id == 0
                ? await client.PostAsJsonAsync("api/customers", model, cancellationToken)
                : await client.PutAsJsonAsync($"api/customers/{model.Id}", model, cancellationToken);
            // The client was awaited first, so the framework's methods ran and the status check
            // has to happen here.
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<CustomerDto>(cancellationToken);
        }, "Customer save");

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        // Because the client is awaited first, the framework's DeleteAsync runs, and the call
        // below is the only status check.
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
        var response = await client.DeleteAsync($"api/customers/{id}", cancellationToken);
        await response.EnsureSuccessOrThrowFriendlyAsync();
    }
}
