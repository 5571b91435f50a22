/*
 * Gives a client that only ever talks to the cloud API a working IOutletConnectivityService. The
 * constructor fixes the profile to cloud mode with a healthy cloud endpoint, and
 * GetActiveApiBaseAddress returns that endpoint. Hub queries answer with null or an empty list,
 * and hub actions (pairing, revocation, sync retry, backups) return an ApiResult failure with a
 * message and a short label. No network call is made. Mode changes, overrides, initialisation and
 * user updates do nothing, so no member here alters the profile; RefreshAsync only raises Changed
 * so that listeners re-read it.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class CloudOnlyOutletConnectivityService : IOutletConnectivityService
{
    public CloudOnlyOutletConnectivityService(Uri cloudApiBaseAddress)
    {
        Profile = new OutletEndpointProfileDto
        {
            Mode = OutletHubModes.Cloud,
            CloudApiBaseUrl = EnsureTrailingSlash(cloudApiBaseAddress.ToString()),
            CloudApiHealthy = true,
            ActiveEndpointLabel = "Cloud"
        };
    }

    /// <summary>
    /// Raised only by RefreshAsync; no other member of this class invokes it.
    /// </summary>
    public event Action? Changed;
    public OutletEndpointProfileDto Profile { get; }
    public Task InitialiseAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    /// <summary>
    /// Null here, and the empty lists below, stand for "no hub" to callers rather than being
    /// errors.
    /// </summary>
    public Task<OutletHubStatusDto?> GetHubStatusAsync(CancellationToken cancellationToken = default) => Task.FromResult<OutletHubStatusDto?>(null);
    public Task<IReadOnlyList<OutletHubDiscoveryDto>> DiscoverHubsAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<OutletHubDiscoveryDto>>([]);
    public Task<OutletHubDiscoveryDto?> ProbeHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default) => Task.FromResult<OutletHubDiscoveryDto?>(null);
    public Task<OutletHubStatusDto?> SelectHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default) => Task.FromResult<OutletHubStatusDto?>(null);
    /// <summary>
    /// Pairing sessions cannot be started here, so appCode is ignored and a completed failure
    /// result is returned at once.
    /// </summary>
    public Task<ApiResult<OutletHubPairingSessionDto>> CreatePairingSessionAsync(string appCode, CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletHubPairingSessionDto>.Failure("Pairing QR codes are created by the local Outlet Hub.", "Outlet app required"));
    public Task<ApiResult<OutletHubDevicePairResultDto>> PairDeviceAsync(
        string localApiBaseUrl,
        OutletHubDevicePairRequestDto request,
        CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletHubDevicePairResultDto>.Failure("Device pairing is available in the GaldaNo Windows and Android apps.", "Outlet app required"));
    public Task UpdateCurrentDeviceUserAsync(int? userId, string? displayName, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task<OutletHubFleetHealthDto?> GetFleetHealthAsync(CancellationToken cancellationToken = default) => Task.FromResult<OutletHubFleetHealthDto?>(null);
    public Task<ApiResult<bool>> RevokeDeviceAsync(int deviceRegistryId, string reason, CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<bool>.Failure("Fleet management is available on the Outlet Hub computer.", "Outlet Hub required"));
    public Task<IReadOnlyList<OutletSyncFailureDto>> GetSyncFailuresAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<OutletSyncFailureDto>>([]);
    public Task<ApiResult<OutletSyncRetryResultDto>> RetrySyncFailuresAsync(OutletSyncRetryRequestDto request, CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletSyncRetryResultDto>.Failure("Sync recovery is managed by the GaldaNo Windows or Android outlet app.", "Open an outlet app"));
    public Task<IReadOnlyList<OutletHubBackupItemDto>> GetBackupsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<OutletHubBackupItemDto>>([]);
    public Task<ApiResult<OutletHubBackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletHubBackupResultDto>.Failure("Local database backups are managed by the GaldaNo Outlet Hub.", "Open an outlet app"));
    public Task<ApiResult<OutletHubBackupResultDto>> ValidateBackupAsync(string fileName, CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletHubBackupResultDto>.Failure("Local database backups are managed by the GaldaNo Outlet Hub.", "Open an outlet app"));
    public Task<ApiResult<OutletHubStatusDto>> PairAsync(string localApiBaseUrl, OutletHubPairRequestDto request, CancellationToken cancellationToken = default) =>
        Task.FromResult(ApiResult<OutletHubStatusDto>.Failure("Outlet Hub pairing is available in the GaldaNo Windows and Android apps.", "Use a GaldaNo outlet app"));
    /// <summary>
    /// The requested mode is discarded and Changed is not raised, so the profile stays in cloud
    /// mode.
    /// </summary>
    public Task SetModeAsync(string mode, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // This is the only notification point, letting UI code that refreshes still get a callback
        // even though nothing changed.
        Changed?.Invoke();
        return Task.CompletedTask;
    }
    /// <summary>
    /// A new Uri is parsed from the stored string on each call; it is absolute because it came from
    /// the absolute Uri passed to the constructor.
    /// </summary>
    public Uri GetActiveApiBaseAddress() => new(Profile.CloudApiBaseUrl, UriKind.Absolute);
    /// <summary>
    /// Local API overrides are ignored, so the active address stays the cloud one.
    /// </summary>
    public void SetApiOverride(string localApiBaseUrl) { }
    private static string EnsureTrailingSlash(string value) => value.EndsWith('/') ? value : value + "/";
}
