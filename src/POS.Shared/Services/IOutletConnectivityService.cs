/*
 * Defines how a client finds and switches its API endpoint, the cloud or a local outlet hub, and
 * runs hub tasks: pairing, device revocation, sync retries and backups. Hubs are named by their
 * local API base URL string. Changed tells listeners to re-read state.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public interface IOutletConnectivityService
{
    /// <summary>
    /// Carries no arguments, so subscribers must re-read Profile or query status themselves.
    /// </summary>
    event Action? Changed;

    OutletEndpointProfileDto Profile { get; }

    Task InitialiseAsync(CancellationToken cancellationToken = default);
    Task<OutletHubStatusDto> GetHubStatusAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletHubDiscoveryDto>> DiscoverHubsAsync(CancellationToken cancellationToken = default);
    Task<OutletHubDiscoveryDto> ProbeHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default);
    Task<OutletHubStatusDto> SelectHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default);
    /// <summary>
    /// This call and the pair, revoke, retry and backup calls wrap results in ApiResult; the
    /// queries return bare DTOs.
    /// </summary>
    Task<ApiResult<OutletHubPairingSessionDto>> CreatePairingSessionAsync(string appCode, CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubDevicePairResultDto>> PairDeviceAsync(
        string localApiBaseUrl,
        OutletHubDevicePairRequestDto request,
        CancellationToken cancellationToken = default);
    Task UpdateCurrentDeviceUserAsync(int? userId, string? displayName, CancellationToken cancellationToken = default);
    Task<OutletHubFleetHealthDto> GetFleetHealthAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The device is picked by its registry id, and reason may be null.
    /// </summary>
    Task<ApiResult<bool>> RevokeDeviceAsync(int deviceRegistryId, string? reason, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletSyncFailureDto>> GetSyncFailuresAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletSyncRetryResultDto>> RetrySyncFailuresAsync(
        OutletSyncRetryRequestDto request,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletHubBackupItemDto>> GetBackupsAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubBackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubBackupResultDto>> ValidateBackupAsync(string fileName, CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubStatusDto>> PairAsync(
        string localApiBaseUrl,
        OutletHubPairRequestDto request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Because mode is a plain string, nothing at compile time restricts it to the OutletHubModes
    /// constants.
    /// </summary>
    Task SetModeAsync(string mode, CancellationToken cancellationToken = default);
    Task RefreshAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other members this is synchronous, and it returns a Uri while SetApiOverride
    /// takes a string.
    /// </summary>
    Uri GetActiveApiBaseAddress();
    void SetApiOverride(string localApiBaseUrl);
}
