// Stands in for the Outlet Hub (the outlet's LAN server, not in this project) of the first outlet: its discovery answer
// and status, pairing sessions as the Hub console creates them (one use, ten minutes), the devices paired with it and the
// user signed in on each. The hub's address is the one it was reached on.
using System.Security.Cryptography;
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    public List<OutletHubPairingSessionDto> HubPairingSessions { get; } = [];
    public List<OutletHubDeviceDto> HubDevices { get; } = [];

    private OutletDto HubOutlet => Outlets[0];
    private string HubId => "HUB-" + HubOutlet.Code;

    public OutletHubDiscoveryDto HubDiscovery(string localApiBaseUrl) => new()
    {
        IsPaired = true, IsOperationalDataReady = true, HubId = HubId, HubName = HubOutlet.Name + " Hub", OutletCode = HubOutlet.Code,
        OutletName = HubOutlet.Name, LocalApiBaseUrl = localApiBaseUrl, AppVersion = typeof(PosStore).Assembly.GetName().Version?.ToString(3) ?? "1.0.0",
        RegisteredDevices = HubDevices.Count, OnlineDevices = HubDevices.Count(d => d.IsOnline),
        ConnectedUsers = HubDevices.Select(d => d.UserDisplayName).Where(name => name.Length > 0).Distinct().Count(), RespondedAtUtc = DateTime.UtcNow
    };

    public OutletHubStatusDto HubStatus(string localApiBaseUrl)
    {
        var hub = HubDiscovery(localApiBaseUrl);
        return new OutletHubStatusDto
        {
            HubId = hub.HubId, HubName = hub.HubName, Mode = OutletHubModes.LanPreferred, IsPaired = true, IsLocalDatabaseReady = true,
            IsOperationalDataReady = true, IsCloudReachable = true, IsLanReachable = true, ClientTenantId = HubOutlet.ClientTenantId,
            OutletId = HubOutlet.Id, OutletCode = hub.OutletCode, OutletName = hub.OutletName, LocalApiBaseUrl = localApiBaseUrl,
            LastCloudContactUtc = hub.RespondedAtUtc, AppVersion = hub.AppVersion, RegisteredDevices = hub.RegisteredDevices,
            OnlineDevices = hub.OnlineDevices, ConnectedUsers = hub.ConnectedUsers
        };
    }

    public OutletHubPairingSessionDto CreateHubPairingSession(string localApiBaseUrl, string? appCode)
    {
        var app = string.IsNullOrWhiteSpace(appCode) ? SubscriptionAppCodes.Captain : appCode.Trim().ToUpperInvariant();
        var session = new OutletHubPairingSessionDto
        {
            SessionId = Guid.NewGuid().ToString("N"), PairingCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(),
            AppCode = app, AppName = SubscriptionAppCodes.DisplayName(app), ExpiresAtUtc = DateTime.UtcNow.AddMinutes(10)
        };
        session.PairingUri = $"galdano://hub-pair?hub={Uri.EscapeDataString(HubId)}&url={Uri.EscapeDataString(localApiBaseUrl)}"
                             + $"&session={session.SessionId}&code={session.PairingCode}&app={app}";
        HubPairingSessions.Add(session);
        return session;
    }

    public OutletHubDevicePairResultDto PairHubDevice(string deviceId, OutletHubDevicePairRequestDto request)
    {
        var session = HubPairingSessions.FirstOrDefault(s => s.SessionId == request.SessionId && s.PairingCode == request.PairingCode.Trim()
                                                             && s.ExpiresAtUtc > DateTime.UtcNow)
                      ?? throw new ApiProblemException("This pairing QR has expired or was already used. Create a new one on the Outlet Hub.");
        if (!session.AppCode.Equals(request.AppCode, StringComparison.OrdinalIgnoreCase))
        {
            throw new ApiProblemException($"This pairing QR was created for {session.AppName}.");
        }

        HubPairingSessions.Remove(session);
        var device = HubDevice(deviceId, request.UserDisplayName);
        device.DeviceName = request.DeviceType + " " + deviceId[..Math.Min(6, deviceId.Length)];
        device.DeviceType = request.DeviceType;
        device.AppCode = session.AppCode;
        return new OutletHubDevicePairResultDto
        {
            IsSuccess = true, Message = $"Paired with {HubOutlet.Name}.", ClientTenantId = HubOutlet.ClientTenantId ?? 0,
            OutletId = HubOutlet.Id, OutletName = HubOutlet.Name
        };
    }

    public OutletHubDeviceDto HubDevice(string deviceId, string userDisplayName)
    {
        var device = HubDevices.FirstOrDefault(d => d.DeviceId == deviceId);
        if (device is null) HubDevices.Add(device = new OutletHubDeviceDto { DeviceId = deviceId });
        device.UserDisplayName = userDisplayName.Trim();
        device.IsOnline = true;
        device.LastSeenAtUtc = DateTime.UtcNow;
        return device;
    }
}
