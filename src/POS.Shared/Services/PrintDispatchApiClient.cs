using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class PrintDispatchApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public PrintDispatchApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// Sends a print job to the API. The status check runs before deserialization, so an error body
    /// is never read as a PrintJobResultDto.
    /// </summary>
    public Task<ApiResult<PrintJobResultDto>> DispatchAsync(PrintJobRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/print-jobs", request, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return await response.Content.ReadFromJsonAsync<PrintJobResultDto>(cancellationToken);
        }, "Print dispatch");
}
