/*
 * Calls the operating-expenses endpoints to list expenses with filters, save one expense and
 * delete one by id. Each call builds an authorised HttpClient from the factory and auth service
 * and runs inside ApiClientHelper.ExecuteAsync under a label naming the operation, with the
 * outcome returned as an ApiResult. Save and delete pass the response through
 * EnsureSuccessOrThrowFriendlyAsync before using it, while the list call relies on
 * GetFromJsonAsync, which throws on a non-success status.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class OperatingExpensesApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public OperatingExpensesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// A JSON null body deserialises to null and is replaced by an empty result DTO, so the caller
    /// gets a value instead of null.
    /// </summary>
    public Task<ApiResult<OperatingExpenseListResultDto>> GetAsync(OperatingExpenseFilterDto filter, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var query = BuildQuery(filter);
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<OperatingExpenseListResultDto>($"api/operating-expenses?{query}", cancellationToken)
                   ?? new OperatingExpenseListResultDto();
        }, "Operating expenses");

    /// <summary>
    /// The upsert DTO goes to one POST endpoint, and the body of the response is read back as the
    /// saved expense.
    /// </summary>
    public Task<ApiResult<OperatingExpenseDto>> SaveAsync(OperatingExpenseUpsertDto request, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/operating-expenses", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<OperatingExpenseDto>(cancellationToken);
        }, "Save operating expense");

    /// <summary>
    /// The body only ever returns true: a failing status is handled by the check throwing, not by a
    /// false value.
    /// </summary>
    public Task<ApiResult<bool>> DeleteAsync(int id, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"api/operating-expenses/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Delete operating expense");

    /// <summary>
    /// Category and search are always sent, as empty strings when null, and every text value is
    /// escaped. For example, Category "Rent &amp; Utilities" becomes
    /// category=Rent%20%26%20Utilities, so the "&amp;" cannot split the query.
    /// </summary>
    private static string BuildQuery(OperatingExpenseFilterDto filter)
    {
        var values = new List<string>
        {
            "category=" + Uri.EscapeDataString(filter.Category ?? string.Empty),
            "search=" + Uri.EscapeDataString(filter.Search ?? string.Empty),
            $"take={filter.Take}",
            $"pageNumber={filter.PageNumber}",
            $"pageSize={filter.PageSize}"
        };
        // Only a positive outlet id is sent; null or 0 leaves the outlet filter off.
        if (filter.OutletId is > 0)
            values.Add($"outletId={filter.OutletId.Value}");
        // The round-trip "O" format keeps fractional seconds and offset or kind information, and
        // escaping protects the ":" and "+" characters it can contain.
        if (filter.FromDate.HasValue)
            values.Add("fromDate=" + Uri.EscapeDataString(filter.FromDate.Value.ToString("O")));
        if (filter.ToDate.HasValue)
            values.Add("toDate=" + Uri.EscapeDataString(filter.ToDate.Value.ToString("O")));
        return string.Join("&", values);
    }
}
