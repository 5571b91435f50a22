// Stands in for the Outlet Hub (the outlet's LAN server, not in this project): discovery, status, the Hub console's
// pairing session, device pairing and the device's current user, answered for the first outlet on the address the
// call came to. Anonymous, as the hub answers devices on its LAN; a device names itself in the X-GaldaNo-Device header.
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace PosApi;

public static class OutletHubEndpoints
{
    private static string HubAddress(this HttpContext http) => $"{http.Request.Scheme}://{http.Request.Host}{http.Request.PathBase}/";

    private static string DeviceId(this HttpContext http) => http.Request.Headers[OutletHubConnectivityService.DeviceIdHeader].ToString();

    public static void MapOutletHubEndpoints(this WebApplication app)
    {
        var hub = app.MapGroup("api/outlet-hub");
        hub.MapGet("discovery", (HttpContext http, PosStore store) => store.HubDiscovery(http.HubAddress()));
        hub.MapGet("status", (HttpContext http, PosStore store) => store.HubStatus(http.HubAddress()));
        hub.MapPost("pairing-sessions", (string? appCode, HttpContext http, PosStore store) => store.CreateHubPairingSession(http.HubAddress(), appCode));
        hub.MapPost("devices/pair", (OutletHubDevicePairRequestDto request, HttpContext http, PosStore store) => store.PairHubDevice(http.DeviceId(), request));
        hub.MapPost("devices/current-user", (OutletHubDeviceDto request, HttpContext http, PosStore store)
            => store.HubDevice(http.DeviceId(), request.UserDisplayName));
    }
}
