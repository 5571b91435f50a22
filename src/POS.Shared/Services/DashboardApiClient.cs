/*
 * Fetches the dashboard summary through the authorized client and wraps it in an ApiResult
 * labelled "Dashboard".
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class DashboardApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public DashboardApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<DashboardSummaryDto>> GetSummaryAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // A JSON null body becomes an empty DashboardSummaryDto.
            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                       .GetFromJsonAsync<DashboardSummaryDto>("api/dashboard", cancellationToken)
                   ?? new DashboardSummaryDto();
        }, "Dashboard");
}
