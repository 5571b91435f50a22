/*
 * Fetches traceable retail inventory with one GET on an injected HttpClient rather than the
 * authorized factory. HTTP and unsupported-content errors become a failed ApiResult with a fixed
 * message, while other exceptions propagate.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class RetailInventoryApiClient(HttpClient httpClient)
{
    public async Task<ApiResult<List<RetailTraceItemDto>>> TraceAsync(string search = "", string mode = "", CancellationToken cancellationToken = default)
    {
        try
        {
            // Both values are escaped; the empty defaults still send "search=&mode=". A null body
            // becomes an empty list.
            return ApiResult<List<RetailTraceItemDto>>.Success(
                await httpClient.GetFromJsonAsync<List<RetailTraceItemDto>>(
                    $"api/retail-inventory/trace?search={Uri.EscapeDataString(search)}&mode={Uri.EscapeDataString(mode)}",
                    cancellationToken) ?? []);
        }
        catch (Exception exception) when (exception is HttpRequestException or NotSupportedException)
        {
            return ApiResult<List<RetailTraceItemDto>>.Failure("Unable to load traceable inventory.");
        }
    }
}
