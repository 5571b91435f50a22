namespace POS.Shared.Entities;

/// <summary>
/// Reusable checkout discount/offer campaign for tenant, branch, or POS.
/// </summary>
public class DiscountCoupon
{
    public int Id { get; set; }

    /// <summary>Null = global/all clients (admin-level coupon).</summary>
    public int? ClientTenantId { get; set; }

    /// <summary>Null = all branches/POS terminals for the tenant.</summary>
    public int? OutletId { get; set; }

    /// <summary>
    /// Code and Name default to an empty string rather than null.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    /// <summary>Amount or Percentage.</summary>
    public string DiscountType { get; set; } = "Amount";
    /// <summary>
    /// How Value is read depends on DiscountType: a money amount for "Amount", a percentage for
    /// "Percentage".
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>Optional maximum monetary discount cap, mainly for percentage coupons.</summary>
    public decimal? MaximumDiscount { get; set; }

    public decimal MinimumSubtotal { get; set; }

    /// <summary>Only orders whose contributed subtotal/quantity includes this category are eligible.</summary>
    public int? CategoryId { get; set; }

    /// <summary>Only orders whose contributed subtotal/quantity includes this product are eligible.</summary>
    public int? ProductId { get; set; }

    /// <summary>Null = unlimited redemptions.</summary>
    public int? MaxRedemptions { get; set; }
    /// <summary>
    /// Starts at 0 on a new coupon.
    /// </summary>
    public int RedeemedCount { get; set; }

    /// <summary>Optional customer restriction.</summary>
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;

    /// <summary>CSV of outlet IDs for multi-outlet campaigns. Empty means all outlets of the tenant.</summary>
    public string OutletIdsCsv { get; set; } = string.Empty;

    /// <summary>First order only campaign flag.</summary>
    public bool FirstOrderOnly { get; set; }

    /// <summary>Single-use per customer restriction.</summary>
    public bool SingleUsePerCustomer { get; set; }

    /// <summary>Max redemptions per customer; null = unlimited per customer.</summary>
    public int? MaxRedemptionsPerCustomer { get; set; }

    /// <summary>Approval threshold for amount discounts; orders above this require supervisor approval.</summary>
    public decimal? ApprovalThresholdAmount { get; set; }

    /// <summary>Approval threshold for percentage discounts; orders above this require supervisor approval.</summary>
    public decimal? ApprovalThresholdPercent { get; set; }

    /// <summary>CSV of active weekdays, e.g. Mon,Tue,Wed. Empty means every day.</summary>
    public string ActiveDaysCsv { get; set; } = string.Empty;

    /// <summary>Optional active time start, HH:mm in tenant-local time.</summary>
    public string ActiveStartTime { get; set; } = string.Empty;

    /// <summary>Optional active time end, HH:mm in tenant-local time.</summary>
    public string ActiveEndTime { get; set; } = string.Empty;

    /// <summary>
    /// Set to the UTC time the object is constructed, so a coupon saved without an explicit start
    /// begins at creation. This is UTC, while ActiveStartTime and ActiveEndTime are tenant-local
    /// HH:mm strings.
    /// </summary>
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// New coupons are active unless switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Both timestamps are UTC and are set when the object is constructed.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Navigation properties, nullable to match the optional OutletId, CustomerId, CategoryId and
    /// ProductId keys.
    /// </summary>
    public Outlet? Outlet { get; set; }
    public Customer? Customer { get; set; }
    public Category? Category { get; set; }
    public Product? Product { get; set; }
}
