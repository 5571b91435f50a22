/*
 * Adds LAN Outlet Hub access on top of CloudOnlyOutletConnectivityService. The profile,
 * initialisation, pairing sessions, fleet, sync-failure, backup, PairAsync and mode calls pass
 * straight to the wrapped instance. Hub status, discovery, hub selection, device pairing and
 * current-user updates go directly to a hub over HTTP. All of them share the wrapped Profile:
 * SelectHubAsync writes a hub URL into it, RefreshAsync puts it back to cloud when that hub stops
 * answering, and GetActiveApiBaseAddress reads it to pick the base address. Every hub request
 * carries this instance's random device id header.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class OutletHubConnectivityService : IOutletConnectivityService
{
    /// <summary>
    /// Header that carries _deviceId on every hub request made through CreateHubClient.
    /// </summary>
    public const string DeviceIdHeader = "X-GaldaNo-Device";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly CloudOnlyOutletConnectivityService _cloud;
    private readonly IReadOnlyList<string> _hubAddresses;
    /// <summary>
    /// Generated once per service instance as 32 hex digits without hyphens. Nothing here stores
    /// it, so each new instance appears to hubs as a new device.
    /// </summary>
    private readonly string _deviceId = Guid.NewGuid().ToString("N");

    public OutletHubConnectivityService(IHttpClientFactory httpClientFactory, Uri cloudApiBaseAddress, IReadOnlyList<string> hubAddresses)
    {
        _httpClientFactory = httpClientFactory;
        // The wrapped cloud service is created and owned here, and its Profile is the only profile
        // this class reads or changes.
        _cloud = new CloudOnlyOutletConnectivityService(cloudApiBaseAddress);
        _hubAddresses = hubAddresses;
    }

    public event Action? Changed;
    public OutletEndpointProfileDto Profile => _cloud.Profile;
    public Task InitialiseAsync(CancellationToken cancellationToken = default) => _cloud.InitialiseAsync(cancellationToken);
    /// <summary>
    /// An empty LocalApiBaseUrl means no hub is selected, so it returns null without sending a
    /// request. Null also comes back when the hub call yields no data.
    /// </summary>
    public async Task<OutletHubStatusDto?> GetHubStatusAsync(CancellationToken cancellationToken = default) =>
        Profile.LocalApiBaseUrl.Length == 0 ? null : await GetFromHubAsync<OutletHubStatusDto>(Profile.LocalApiBaseUrl, "status", cancellationToken);
    /// <summary>
    /// Probes every configured address at once. Addresses that yield no data are dropped by OfType,
    /// and the rest keep the order of _hubAddresses.
    /// </summary>
    public async Task<IReadOnlyList<OutletHubDiscoveryDto>> DiscoverHubsAsync(CancellationToken cancellationToken = default) =>
        (await Task.WhenAll(_hubAddresses.Select(address => ProbeHubAsync(address, cancellationToken)))).OfType<OutletHubDiscoveryDto>().ToList();
    public Task<OutletHubDiscoveryDto?> ProbeHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default) =>
        GetFromHubAsync<OutletHubDiscoveryDto>(localApiBaseUrl, "discovery", cancellationToken);
    public async Task<OutletHubStatusDto?> SelectHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default)
    {
        // Only a hub that answers its status endpoint is adopted. On null the Profile is left as
        // it was and Changed is not raised.
        var status = await GetFromHubAsync<OutletHubStatusDto>(localApiBaseUrl, "status", cancellationToken);
        if (status is not null)
        {
            SetApiOverride(localApiBaseUrl);
            Changed?.Invoke();
        }
        return status;
    }
    public Task<ApiResult<OutletHubPairingSessionDto>> CreatePairingSessionAsync(string appCode, CancellationToken cancellationToken = default) =>
        _cloud.CreatePairingSessionAsync(appCode, cancellationToken);
    public Task<ApiResult<OutletHubDevicePairResultDto>> PairDeviceAsync(
        string localApiBaseUrl,
        OutletHubDevicePairRequestDto request,
        CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            // Posts the pairing request with the device header. A non-success status becomes an
            // exception with the given friendly message, which ExecuteAsync turns into the
            // ApiResult.
            var response = await CreateHubClient().PostAsJsonAsync(HubUri(localApiBaseUrl, "devices/pair"), request, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync("Outlet Hub rejected this pairing request.");
            return await response.Content.ReadFromJsonAsync<OutletHubDevicePairResultDto>(cancellationToken);
        }, "Outlet Hub pairing");
    public async Task UpdateCurrentDeviceUserAsync(int? userId, string? displayName, CancellationToken cancellationToken = default)
    {
        // Returns silently when no hub is selected.
        if (Profile.LocalApiBaseUrl.Length == 0) return;
        await ApiClientHelper.ExecuteAsync(async () =>
        {
            // Sends this instance's device id and display name, with a null name sent as an empty
            // string.
            var response = await CreateHubClient().PostAsJsonAsync(HubUri(Profile.LocalApiBaseUrl, "devices/current-user"),
                new OutletHubDeviceDto { DeviceId = _deviceId, UserDisplayName = displayName ?? string.Empty }, cancellationToken);
            await response.EnsureSuccessOrThrowFriendlyAsync();
            return true;
        }, "Outlet Hub device user");
    }
    public Task<OutletHubFleetHealthDto?> GetFleetHealthAsync(CancellationToken cancellationToken = default) => _cloud.GetFleetHealthAsync(cancellationToken);
    public Task<ApiResult<bool>> RevokeDeviceAsync(int deviceRegistryId, string reason, CancellationToken cancellationToken = default) =>
        _cloud.RevokeDeviceAsync(deviceRegistryId, reason, cancellationToken);
    public Task<IReadOnlyList<OutletSyncFailureDto>> GetSyncFailuresAsync(CancellationToken cancellationToken = default) => _cloud.GetSyncFailuresAsync(cancellationToken);
    public Task<ApiResult<OutletSyncRetryResultDto>> RetrySyncFailuresAsync(OutletSyncRetryRequestDto request, CancellationToken cancellationToken = default) =>
        _cloud.RetrySyncFailuresAsync(request, cancellationToken);
    public Task<IReadOnlyList<OutletHubBackupItemDto>> GetBackupsAsync(CancellationToken cancellationToken = default) => _cloud.GetBackupsAsync(cancellationToken);
    public Task<ApiResult<OutletHubBackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default) => _cloud.CreateBackupAsync(cancellationToken);
    public Task<ApiResult<OutletHubBackupResultDto>> ValidateBackupAsync(string fileName, CancellationToken cancellationToken = default) =>
        _cloud.ValidateBackupAsync(fileName, cancellationToken);
    public Task<ApiResult<OutletHubStatusDto>> PairAsync(string localApiBaseUrl, OutletHubPairRequestDto request, CancellationToken cancellationToken = default) =>
        _cloud.PairAsync(localApiBaseUrl, request, cancellationToken);
    public Task SetModeAsync(string mode, CancellationToken cancellationToken = default) => _cloud.SetModeAsync(mode, cancellationToken);
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // Falls back to cloud only when a hub is set and its status comes back null. Changed fires
        // either way, so listeners re-read Profile after every refresh.
        if (Profile.LocalApiBaseUrl.Length > 0 && await GetHubStatusAsync(cancellationToken) is null)
        {
            Profile.Mode = OutletHubModes.Cloud;
            Profile.LocalApiBaseUrl = string.Empty;
            Profile.ActiveEndpointLabel = "Cloud";
        }
        Changed?.Invoke();
    }
    /// <summary>
    /// A selected hub URL wins over the cloud URL; with an empty local URL the cloud base is used.
    /// The Uri constructor throws if the chosen string is not absolute.
    /// </summary>
    public Uri GetActiveApiBaseAddress() => new(Profile.LocalApiBaseUrl.Length > 0 ? Profile.LocalApiBaseUrl : Profile.CloudApiBaseUrl, UriKind.Absolute);
    public void SetApiOverride(string localApiBaseUrl)
    {
        Profile.Mode = OutletHubModes.LanPreferred;
        Profile.LocalApiBaseUrl = localApiBaseUrl.TrimEnd('/') + "/";
        Profile.ActiveEndpointLabel = "Outlet Hub";
    }

    private HttpClient CreateHubClient()
    {
        // A fresh client is made for each request, and the device header is added to its defaults.
        var client = _httpClientFactory.CreatePosApiClient();
        client.DefaultRequestHeaders.Add(DeviceIdHeader, _deviceId);
        return client;
    }

    private static Uri HubUri(string localApiBaseUrl, string path) => new(new Uri(localApiBaseUrl.TrimEnd('/') + "/"), $"{ApiRoutes.OutletHub}/{path}");

    /// <summary>
    /// Callers receive only Data, so any error details in the ApiResult are dropped and a failed
    /// call looks like a null result.
    /// </summary>
    private async Task<T?> GetFromHubAsync<T>(string localApiBaseUrl, string path, CancellationToken cancellationToken) where T : class =>
        (await ApiClientHelper.ExecuteAsync(() => CreateHubClient().GetFromJsonAsync<T>(HubUri(localApiBaseUrl, path), cancellationToken), "Outlet Hub")).Data;
}
