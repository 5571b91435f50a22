/*
 * Loads the workspace experience settings with one authorized GET, run inside
 * ApiClientHelper.ExecuteAsync under the label "POS experience". A JSON null body is passed on as
 * null, with no fallback.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class WorkspaceApiClient(
    IHttpClientFactory httpClientFactory,
    IClientAuthService authService)
{
    public Task<ApiResult<WorkspaceExperienceDto>> GetExperienceAsync(CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
            await httpClientFactory.CreateAuthorizedClientAsync(authService).GetFromJsonAsync<WorkspaceExperienceDto>("api/workspace/experience", cancellationToken),
            "POS experience");
    }
}
