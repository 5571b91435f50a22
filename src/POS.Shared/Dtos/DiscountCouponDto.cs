/*
 * Models discount coupons as a read model, an upsert model and a quote request that checks a code
 * against a cart. The read and upsert models share the coupon rules: type and value, an optional
 * cap, minimum subtotal, redemption limits, customer, category or product targeting, first-order
 * and single-use flags, active days and hours, approval thresholds and a validity window. Only the
 * read model adds display names, RedeemedCount, IsCurrentlyRedeemable and QuotedDiscount. Outlets
 * appear both as a single nullable OutletId and as a list; the read model also carries them as a
 * CSV string.
 */
namespace POS.Shared.Dtos;

public class DiscountCouponDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string OutletIdsCsv { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DiscountType { get; set; } = "Amount";
    public decimal Value { get; set; }
    /// <summary>
    /// MaximumDiscount is nullable, so it can be absent. MinimumSubtotal, by contrast, always has a
    /// value, which is zero by default.
    /// </summary>
    public decimal? MaximumDiscount { get; set; }
    public decimal MinimumSubtotal { get; set; }
    public int? MaxRedemptions { get; set; }
    public int RedeemedCount { get; set; }
    public int? MaxRedemptionsPerCustomer { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string CustomerPhone { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public int? ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public bool FirstOrderOnly { get; set; }
    public bool SingleUsePerCustomer { get; set; }
    /// <summary>
    /// Active days are held as one CSV string and the start and end times as plain strings, not as
    /// typed values.
    /// </summary>
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
    /// <summary>
    /// There are two approval thresholds, an amount and a percent; each is nullable and can be set
    /// on its own.
    /// </summary>
    public decimal? ApprovalThresholdAmount { get; set; }
    public decimal? ApprovalThresholdPercent { get; set; }
    /// <summary>
    /// StartsAt takes DateTime.UtcNow when the object is constructed, so an unset start is the
    /// moment of creation in UTC rather than DateTime.MinValue.
    /// </summary>
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsCurrentlyRedeemable { get; set; }
    public decimal QuotedDiscount { get; set; }
    public string Description { get; set; } = string.Empty;
}

public class DiscountCouponUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DiscountType { get; set; } = "Amount";
    public decimal Value { get; set; }
    public decimal? MaximumDiscount { get; set; }
    public decimal MinimumSubtotal { get; set; }
    public int? MaxRedemptions { get; set; }
    public int? MaxRedemptionsPerCustomer { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public int? ProductId { get; set; }
    public bool FirstOrderOnly { get; set; }
    public bool SingleUsePerCustomer { get; set; }
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
    public decimal? ApprovalThresholdAmount { get; set; }
    public decimal? ApprovalThresholdPercent { get; set; }
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// A quote carries the outlet, the coupon code, the customer by id or phone, and the cart subtotal.
/// It also carries each line's product, category and subtotal, which gives what is needed to match
/// a category- or product-targeted coupon to specific lines.
/// </summary>
public class CouponRedemptionQuoteDto
{
    public int OutletId { get; set; }
    public string Code { get; set; } = string.Empty;
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;
    public decimal SubTotal { get; set; }
    public List<CouponRedemptionItemDto> Items { get; set; } = new();
}

public class CouponRedemptionItemDto
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
    public decimal LineSubTotal { get; set; }
}
