/*
 * Defines application codes for subscriptions and the shapes for plans, tenant subscriptions,
 * per-app seat entitlements, subscription changes, events and alerts. TenantSubscriptionDto
 * derives days left and whether the tenant may operate from its dates and status. Entitlements
 * derive remaining seats from allowed and registered counts. SubscriptionChangeDto holds the same
 * limits as nullable values.
 */
namespace POS.Shared.Dtos;

public static class SubscriptionAppCodes
{
    public const string WindowsPos = "WINDOWS_POS";
    public const string Captain = "CAPTAIN";
    public const string PrintBridge = "PRINT_BRIDGE";
    public const string OutletHub = "OUTLET_HUB";
    public const string TabletPos = "TABLET_POS";
    public const string Reports = "REPORTS";
    public const string FutureApp = "FUTURE_APP";

    /// <summary>
    /// Lists all seven codes declared above, in declaration order.
    /// </summary>
    public static readonly string[] All =
    [
        WindowsPos,
        Captain,
        PrintBridge,
        OutletHub,
        TabletPos,
        Reports,
        FutureApp
    ];

    /// <summary>
    /// Normalizes before matching: null becomes empty, then the code is trimmed and upper-cased
    /// invariantly, so " captain " maps to the Captain label; empty or unknown codes fall through
    /// to the generic application label.
    /// </summary>
    public static string DisplayName(string appCode) => (appCode ?? string.Empty).Trim().ToUpperInvariant() switch
    {
        WindowsPos => "Windows POS",
        Captain => "GaldaNo Captain",
        PrintBridge => "Print Bridge",
        OutletHub => "Outlet Hub",
        TabletPos => "Tablet POS",
        Reports => "GaldaNo Reports",
        FutureApp => "Upcoming application",
        _ => "GaldaNo application"
    };
}

public sealed class SubscriptionAppEntitlementDto
{
    public string AppCode { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public int AllowedCount { get; set; }

    public int RegisteredCount { get; set; }

    public int OnlineCount { get; set; }

    /// <summary>
    /// Clamped at zero: AllowedCount 3 with RegisteredCount 5 gives 0, not -2.
    /// </summary>
    public int RemainingCount => Math.Max(0, AllowedCount - RegisteredCount);
}

public class SubscriptionFeatureDto
{
    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool IsEnabled { get; set; }
}

public class SubscriptionPlanDto
{
    public int Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string BillingCycle { get; set; } = string.Empty;

    public string Currency { get; set; } = "INR";

    public decimal? Amount { get; set; }

    public int MaxOutlets { get; set; }

    public int MaxUsers { get; set; }

    public int MaxDevicesPerOutlet { get; set; }

    public bool IsActive { get; set; }
}

public class TenantSubscriptionDto
{
    public int Id { get; set; }

    public int ClientTenantId { get; set; }

    public string ClientCode { get; set; } = string.Empty;

    public string ClientName { get; set; } = string.Empty;

    public string PlanCode { get; set; } = string.Empty;

    public string PlanName { get; set; } = string.Empty;

    public string Status { get; set; } = "Trial";

    public string BillingCycle { get; set; } = "Trial";

    public string Currency { get; set; } = "INR";

    public decimal? Amount { get; set; }

    public DateTime StartsAt { get; set; }

    public DateTime? EndsAt { get; set; }

    public DateTime? GraceEndsAt { get; set; }

    public bool AutoRenew { get; set; }

    public bool CancelAtPeriodEnd { get; set; }

    public DateTime? CancelledAt { get; set; }

    public string CancellationReason { get; set; } = string.Empty;

    public int MaxOutlets { get; set; }

    public int MaxUsers { get; set; }

    public int MaxDevicesPerOutlet { get; set; }

    public string ExternalReference { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    public DateTime UpdatedAt { get; set; }

    public int OutletCount { get; set; }

    public int UserCount { get; set; }

    public int RegisteredDeviceCount { get; set; }

    public List<SubscriptionFeatureDto> Features { get; set; } = [];

    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = [];

    /// <summary>
    /// Null when there is no end date; otherwise whole days to EndsAt, rounded up and never below
    /// zero. Example: 1.2 days left gives 2, and an end already past gives 0. ToUniversalTime
    /// treats an Unspecified kind as local time.
    /// </summary>
    public int? DaysRemaining => EndsAt.HasValue
        ? Math.Max(0, (int)Math.Ceiling((EndsAt.Value.ToUniversalTime() - DateTime.UtcNow).TotalDays))
        : null;

    /// <summary>
    /// Trial and Active always count as operational; GracePeriod and PastDue count only while
    /// GraceEndsAt is unset or not yet passed; any other status, including differently cased text,
    /// returns false.
    /// </summary>
    public bool IsOperational
    {
        get
        {
            var normalized = Status;
            if (normalized is "Trial" or "Active")
            {
                return true;
            }

            // The or pattern binds inside the is test, so the grace check applies to both
            // GracePeriod and PastDue. Example: PastDue with GraceEndsAt yesterday gives false.
            return normalized is "GracePeriod" or "PastDue" &&
                   (!GraceEndsAt.HasValue || GraceEndsAt.Value.ToUniversalTime() >= DateTime.UtcNow);
        }
    }
}

public class SubscriptionChangeDto
{
    public int ClientTenantId { get; set; }

    /// <summary>
    /// Defaults describe a trial change: plan TRIAL, status and billing cycle Trial, currency INR.
    /// </summary>
    public string PlanCode { get; set; } = "TRIAL";

    public string Status { get; set; } = "Trial";

    public string BillingCycle { get; set; } = "Trial";

    public string Currency { get; set; } = "INR";

    public decimal? Amount { get; set; }

    public DateTime? StartsAt { get; set; }

    public DateTime? EndsAt { get; set; }

    public DateTime? GraceEndsAt { get; set; }

    public bool AutoRenew { get; set; }

    public bool CancelAtPeriodEnd { get; set; }

    /// <summary>
    /// Nullable limits, unlike the plain int limits on TenantSubscriptionDto.
    /// </summary>
    public int? MaxOutlets { get; set; }

    public int? MaxUsers { get; set; }

    public int? MaxDevicesPerOutlet { get; set; }

    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = [];

    public string Reason { get; set; } = string.Empty;

    public string ExternalReference { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;
}

public class SubscriptionEventDto
{
    public int Id { get; set; }

    public int ClientTenantId { get; set; }

    public string EventType { get; set; } = string.Empty;

    public string PlanCode { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }
}

public class SubscriptionAlertDto
{
    /// <summary>
    /// Uses a long id, unlike the int ids on the other subscription shapes.
    /// </summary>
    public long Id { get; set; }

    public int ClientTenantId { get; set; }

    public string AlertType { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public bool IsRead { get; set; }

    public DateTime CreatedAt { get; set; }
}
