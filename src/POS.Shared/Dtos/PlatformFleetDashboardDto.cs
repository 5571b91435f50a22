/*
 * Nested snapshot for a platform-wide fleet view. PlatformFleetDashboardDto holds fleet totals and
 * a list of tenants. Each PlatformFleetTenantDto holds its own counts, hubs and app entitlements,
 * and each PlatformFleetHubDto reports one hub's version, online state, backlog and last contact.
 */
namespace POS.Shared.Dtos;

public sealed class PlatformFleetDashboardDto
{
    public DateTime GeneratedAtUtc { get; set; }
    /// <summary>
    /// These totals are plain settable values and nothing here derives them from Tenants or Hubs,
    /// so whoever fills the object must keep them consistent.
    /// </summary>
    public int TenantCount { get; set; }
    public int ActiveTenantCount { get; set; }
    public int HubCount { get; set; }
    public int OnlineHubCount { get; set; }
    public int AttentionHubCount { get; set; }
    public int OutdatedHubCount { get; set; }
    /// <summary>
    /// Uses long rather than int, as does FailedOperationCount here and on each hub; the tenant
    /// level carries neither count.
    /// </summary>
    public long PendingUploadCount { get; set; }
    public long FailedOperationCount { get; set; }
    public int RegisteredAppCount { get; set; }
    public int OnlineAppCount { get; set; }
    public string CurrentHubVersion { get; set; } = string.Empty;
    public List<PlatformFleetTenantDto> Tenants { get; set; } = new();
}

public sealed class PlatformFleetTenantDto
{
    public int ClientTenantId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ClientCode { get; set; } = string.Empty;
    public string BusinessProfileCode { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public string SubscriptionStatus { get; set; } = string.Empty;
    public string SubscriptionPlanName { get; set; } = string.Empty;
    public int OutletCount { get; set; }
    public int HubCount { get; set; }
    public int OnlineHubCount { get; set; }
    public int AttentionHubCount { get; set; }
    public int OutdatedHubCount { get; set; }
    public List<PlatformFleetHubDto> Hubs { get; set; } = new();
    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = new();
}

public sealed class PlatformFleetHubDto
{
    public string HubId { get; set; } = string.Empty;
    public string HubName { get; set; } = string.Empty;
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public bool IsOnline { get; set; }
    public long PendingUploadCount { get; set; }
    public long FailedOperationCount { get; set; }
    /// <summary>
    /// Nullable, so a hub with no recorded contact needs no placeholder time.
    /// </summary>
    public DateTime? LastSeenAtUtc { get; set; }
}
