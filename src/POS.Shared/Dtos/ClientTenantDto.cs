/*
 * Shapes a client tenant three ways. The read model combines company and GST details, subscription
 * limits, the owner login, setup counts, hub health and the latest invoice, GRN, shift and
 * approval. The upsert model holds only the editable identity, contact, GST and active fields. The
 * tax profile carries just the name, legal name, GSTIN, state and registration flag. The counts
 * and latest-item fields exist only on the read model, so saving through the upsert model cannot
 * change them.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Defaults describe a new tenant: India, GST registered, the GENERAL_RETAIL profile, PendingSetup,
/// and a trial plan limited to one outlet, five users and two devices per outlet.
/// </summary>
public class ClientTenantDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ContactName { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public bool IsGstRegistered { get; set; } = true;
    public string Gstin { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public bool RequireHsnForGstBilling { get; set; }
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public string ProvisioningStatus { get; set; } = "PendingSetup";
    public string SubscriptionStatus { get; set; } = "Trial";
    public string SubscriptionPlanCode { get; set; } = "TRIAL";
    public string SubscriptionPlanName { get; set; } = "Free trial";
    public string SubscriptionBillingCycle { get; set; } = "Trial";
    public int SubscriptionMaxOutlets { get; set; } = 1;
    public int SubscriptionMaxUsers { get; set; } = 5;
    public int SubscriptionMaxDevicesPerOutlet { get; set; } = 2;
    public List<string> EnabledFeatureCodes { get; set; } = new();
    /// <summary>
    /// The subscription end, grace end and trial end are separate nullable dates, so each can be
    /// set or left empty on its own.
    /// </summary>
    public DateTime? SubscriptionEndsAt { get; set; }
    public DateTime? SubscriptionGraceEndsAt { get; set; }
    public DateTime? TrialEndsAt { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// OwnerAuthUserId is nullable, so a tenant can have no owner account linked; the owner name
    /// fields then keep their empty defaults.
    /// </summary>
    public int? OwnerAuthUserId { get; set; }
    public string OwnerUserName { get; set; } = string.Empty;
    public string OwnerDisplayName { get; set; } = string.Empty;
    public bool OwnerIsActive { get; set; }
    public DateTime? OwnerLinkedAt { get; set; }
    public DateTime? OwnerLastLoginAt { get; set; }
    /// <summary>
    /// Outlets, staff users and menus each have a total count and an active count. For example,
    /// OutletCount 3 with ActiveOutletCount 2 means one outlet is inactive.
    /// </summary>
    public int OutletCount { get; set; }
    public int ActiveOutletCount { get; set; }
    public int StaffUserCount { get; set; }
    public int ActiveStaffUserCount { get; set; }
    public int MenuCount { get; set; }
    public int ActiveMenuCount { get; set; }
    public int ActiveCategoryCount { get; set; }
    public int ActiveProductCount { get; set; }
    public int PricedProductCount { get; set; }
    public int HsnMappedProductCount { get; set; }
    public int UomConfiguredProductCount { get; set; }
    public int CostedProductCount { get; set; }
    public int ReorderConfiguredProductCount { get; set; }
    public int CommissionProductCount { get; set; }
    public int StockedProductCount { get; set; }
    public int ActiveSupplierCount { get; set; }
    public int CompletedGrnCount { get; set; }
    public int ActiveCustomerCount { get; set; }
    public int OperatingExpenseCount { get; set; }
    public int VariantProductCount { get; set; }
    public int SerialTrackedProductCount { get; set; }
    public int AvailableSerialCount { get; set; }
    public int BatchTrackedProductCount { get; set; }
    public int ActiveBatchCount { get; set; }
    public int PrintRouteCount { get; set; }
    public int OnlinePrintBridgeCount { get; set; }
    public int RegisteredHubCount { get; set; }
    public int HubCoveredOutletCount { get; set; }
    public int OperationalHubCount { get; set; }
    public int OnlineHubCount { get; set; }
    /// <summary>
    /// These two hub counts are long rather than int, unlike every other count on this type.
    /// </summary>
    public long PendingHubUploadCount { get; set; }
    public long FailedHubOperationCount { get; set; }
    public DateTime? LastHubSeenAt { get; set; }
    public string HubLastError { get; set; } = string.Empty;
    public DateTime? FirstOutletCreatedAt { get; set; }
    public DateTime? FirstStaffUserCreatedAt { get; set; }
    public DateTime? FirstMenuCreatedAt { get; set; }
    /// <summary>
    /// LatestInvoiceTotal is nullable, so a tenant with no invoice can be told apart from one whose
    /// latest invoice totals zero.
    /// </summary>
    public decimal? LatestInvoiceTotal { get; set; }
    public string LatestInvoiceNumber { get; set; } = string.Empty;
    public string LatestInvoiceOutletName { get; set; } = string.Empty;
    public DateTime? LatestInvoiceAt { get; set; }
    public string LatestGrnNumber { get; set; } = string.Empty;
    public string LatestGrnOutletName { get; set; } = string.Empty;
    public string LatestGrnStatus { get; set; } = string.Empty;
    public DateTime? LatestGrnAt { get; set; }
    public string LatestShiftNumber { get; set; } = string.Empty;
    public string LatestShiftOutletName { get; set; } = string.Empty;
    public string LatestShiftStatus { get; set; } = string.Empty;
    public DateTime? LatestShiftAt { get; set; }
    /// <summary>
    /// LatestApprovalIsApproved is a nullable bool, so it can hold "no approval" as well as
    /// approved or rejected.
    /// </summary>
    public bool? LatestApprovalIsApproved { get; set; }
    public string LatestApprovalActionName { get; set; } = string.Empty;
    public string LatestApprovalOutletName { get; set; } = string.Empty;
    public DateTime? LatestApprovalAt { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Holds only the editable tenant fields, with the same defaults as the read model; Id names the
/// tenant the save applies to.
/// </summary>
public class ClientTenantUpsertDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ContactName { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public bool IsGstRegistered { get; set; } = true;
    public string Gstin { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public bool RequireHsnForGstBilling { get; set; }
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public bool IsActive { get; set; }
}

/// <summary>
/// Gives a client's tax identity without the rest of the tenant record.
/// </summary>
public class ClientTaxProfileDto
{
    public string ClientName { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public bool IsGstRegistered { get; set; } = true;
}
