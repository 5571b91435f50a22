// Stands in for the POS API (the real server is not in this project): discount coupons and the redemption quote.
// A quote applies the coupon's rules — active, start and expiry, days and hours, outlet, customer, first order, uses
// (counted from the stored invoices that carry the coupon code), product or category scope and minimum bill — and answers
// the coupon with its QuotedDiscount; a refused coupon answers IsCurrentlyRedeemable = false with the reason as Description,
// and an unknown code answers null (the client reads the body whatever the status).
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    public List<DiscountCouponDto> Coupons { get; } = [];

    private static bool IsPercent(string discountType) => discountType.Trim().StartsWith("Percent", StringComparison.OrdinalIgnoreCase);

    public List<DiscountCouponDto> CouponsOf(StoreUser user, bool activeOnly, int? outletId)
        => Scoped(Coupons, user).Where(c => outletId is not > 0 || c.OutletIds.Count == 0 || c.OutletIds.Contains(outletId.Value))
            .Select(c => CouponView(user, c)).Where(c => !activeOnly || c.IsCurrentlyRedeemable).OrderBy(c => c.Code).ToList();

    private DiscountCouponDto CouponView(StoreUser user, DiscountCouponDto coupon)
    {
        coupon.RedeemedCount = Redemptions(user, coupon).Count();
        coupon.IsCurrentlyRedeemable = CouponRefusal(user, coupon, null) is null;
        coupon.QuotedDiscount = 0;
        coupon.Description = (IsPercent(coupon.DiscountType)
                                 ? $"{coupon.Value:0.##}% off" + (coupon.MaximumDiscount is > 0 ? $" up to {coupon.MaximumDiscount:0.00}" : string.Empty)
                                 : $"{coupon.Value:0.00} off")
                             + (coupon.ProductName.Length > 0 ? $" on {coupon.ProductName}" : coupon.CategoryName.Length > 0 ? $" on {coupon.CategoryName}" : string.Empty)
                             + (coupon.MinimumSubtotal > 0 ? $", bills of {coupon.MinimumSubtotal:0.00} or more" : string.Empty)
                             + (coupon.ExpiresAt is { } expiry ? $", until {expiry:dd MMM yyyy}" : string.Empty);
        return coupon;
    }

    private IEnumerable<InvoiceRecord> Redemptions(StoreUser user, DiscountCouponDto coupon)
        => Scoped(Invoices, user).Where(r => !r.Invoice.IsSalesReturn && coupon.Code.Equals(r.Invoice.CouponCode?.Trim(), StringComparison.OrdinalIgnoreCase));

    public DiscountCouponDto SaveCoupon(StoreUser user, DiscountCouponUpsertDto request)
    {
        var code = request.Code.Trim().ToUpperInvariant();
        if (code.Length == 0 || request.Name.Trim().Length == 0) throw new ApiProblemException("Coupon code and name are required.");
        if (!IsPercent(request.DiscountType) && !request.DiscountType.Trim().Equals("Amount", StringComparison.OrdinalIgnoreCase))
        {
            throw new ApiProblemException("Discount type is Amount or Percent.");
        }

        if (request.Value <= 0 || (IsPercent(request.DiscountType) && request.Value > 100)) throw new ApiProblemException("The discount must be above zero, and at most 100 percent.");
        if (request.ExpiresAt <= request.StartsAt) throw new ApiProblemException("The coupon must expire after it starts.");
        var outlets = request.OutletIds.Concat(request.OutletId is > 0 ? [request.OutletId.Value] : []).Distinct().Select(id => Outlet(user, id)).ToList();
        var old = request.Id > 0 ? Find(Coupons, user, c => c.Id == request.Id, $"Coupon {request.Id}") : null;
        if (Scoped(Coupons, user).Any(c => c != old && c.Code == code)) throw new ApiProblemException($"Coupon code {code} is already in use.");
        var customer = request.CustomerId is > 0 ? Find(Customers, user, c => c.Id == request.CustomerId, $"Customer {request.CustomerId}") : null;
        var category = request.CategoryId is > 0 ? Find(Categories, user, c => c.Id == request.CategoryId, $"Category {request.CategoryId}") : null;
        var product = request.ProductId is > 0 ? Find(Products, user, p => p.Id == request.ProductId, $"Product {request.ProductId}") : null;

        var coupon = Own(Copy<DiscountCouponDto>(request), TenantOf(user));
        coupon.Id = old?.Id ?? NextId<DiscountCouponDto>();
        coupon.Code = code;
        coupon.Name = request.Name.Trim();
        coupon.DiscountType = IsPercent(request.DiscountType) ? "Percent" : "Amount";
        coupon.OutletIds = outlets.Select(o => o.Id).ToList();
        coupon.OutletId = outlets.Count == 1 ? outlets[0].Id : null;
        coupon.OutletIdsCsv = string.Join(",", coupon.OutletIds);
        coupon.OutletName = outlets.Count == 0 ? "All outlets" : string.Join(", ", outlets.Select(o => o.Name));
        coupon.CustomerName = customer?.Name ?? string.Empty;
        coupon.CustomerPhone = request.CustomerPhone.Trim().Length > 0 ? request.CustomerPhone.Trim() : customer?.PhoneNumber ?? string.Empty;
        coupon.CategoryName = category?.Name ?? string.Empty;
        coupon.ProductName = product?.Name ?? string.Empty;
        Replace(Coupons, old, coupon);
        return CouponView(user, coupon);
    }

    public void DeleteCoupon(StoreUser user, int id) => Coupons.Remove(Find(Coupons, user, c => c.Id == id, $"Coupon {id}"));

    private static decimal EligibleSubtotal(DiscountCouponDto coupon, CouponRedemptionQuoteDto quote)
        => coupon.ProductId is > 0 || coupon.CategoryId is > 0
            ? quote.Items.Where(i => i.ProductId == coupon.ProductId || i.CategoryId == coupon.CategoryId).Sum(i => i.LineSubTotal)
            : quote.SubTotal;

    private string? CouponRefusal(StoreUser user, DiscountCouponDto coupon, CouponRedemptionQuoteDto? quote)
    {
        var now = DateTime.UtcNow;
        var code = coupon.Code;
        if (!coupon.IsActive) return $"Coupon {code} is not active.";
        if (coupon.StartsAt > now) return $"Coupon {code} starts on {coupon.StartsAt:dd MMM yyyy}.";
        if (coupon.ExpiresAt <= now) return $"Coupon {code} expired on {coupon.ExpiresAt:dd MMM yyyy}.";
        if (coupon.MaxRedemptions is { } max && coupon.RedeemedCount >= max) return $"Coupon {code} has been fully redeemed.";
        var days = coupon.ActiveDaysCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (days.Length > 0 && !days.Any(d => now.DayOfWeek.ToString().StartsWith(d.Length >= 3 ? d[..3] : d, StringComparison.OrdinalIgnoreCase)))
        {
            return $"Coupon {code} is valid on {coupon.ActiveDaysCsv} only.";
        }

        if (TimeSpan.TryParse(coupon.ActiveStartTime, out var start) && TimeSpan.TryParse(coupon.ActiveEndTime, out var end) && (now.TimeOfDay < start || now.TimeOfDay > end))
        {
            return $"Coupon {code} is valid from {coupon.ActiveStartTime} to {coupon.ActiveEndTime} only.";
        }

        if (quote is null) return null;
        if (coupon.OutletIds.Count > 0 && !coupon.OutletIds.Contains(quote.OutletId)) return $"Coupon {code} is not valid at this outlet.";
        var phone = quote.CustomerPhone.Trim();
        var customer = Scoped(Customers, user).FirstOrDefault(c => quote.CustomerId is > 0 ? c.Id == quote.CustomerId : phone.Length > 0 && c.PhoneNumber == phone);
        if ((coupon.CustomerId is > 0 && customer?.Id != coupon.CustomerId)
            || (coupon.CustomerPhone.Length > 0 && coupon.CustomerPhone != (customer?.PhoneNumber ?? phone)))
        {
            return $"Coupon {code} belongs to another customer.";
        }

        if ((coupon.FirstOrderOnly || coupon.SingleUsePerCustomer || coupon.MaxRedemptionsPerCustomer is not null) && customer is null)
        {
            return $"Choose the customer to use coupon {code}.";
        }

        var customerUses = customer is null ? 0 : Redemptions(user, coupon).Count(r => r.CustomerId == customer.Id);
        if ((coupon.SingleUsePerCustomer && customerUses > 0) || customerUses >= (coupon.MaxRedemptionsPerCustomer ?? int.MaxValue))
        {
            return $"This customer has already used coupon {code}.";
        }

        if (coupon.FirstOrderOnly && Scoped(Invoices, user).Any(r => r.CustomerId == customer!.Id && !r.Invoice.IsSalesReturn)) return $"Coupon {code} is for a first order only.";
        if (EligibleSubtotal(coupon, quote) <= 0) return $"No item on the bill qualifies for coupon {code}.";
        if (quote.SubTotal < coupon.MinimumSubtotal) return $"Coupon {code} needs a bill of at least {coupon.MinimumSubtotal:0.00}.";
        return null;
    }

    public DiscountCouponDto? QuoteCoupon(StoreUser user, CouponRedemptionQuoteDto request, bool bestOffer)
    {
        request.OutletId = Outlet(user, request.OutletId).Id;
        var code = request.Code.Trim().ToUpperInvariant();
        var quotes = Scoped(Coupons, user).Where(c => bestOffer || c.Code == code).Select(c =>
        {
            CouponView(user, c);
            var refusal = CouponRefusal(user, c, request);
            var eligible = EligibleSubtotal(c, request);
            var discount = IsPercent(c.DiscountType) ? Math.Round(eligible * c.Value / 100, 2) : c.Value;
            c.IsCurrentlyRedeemable = refusal is null;
            c.QuotedDiscount = refusal is null ? Math.Min(Math.Min(discount, c.MaximumDiscount is > 0 ? c.MaximumDiscount.Value : discount), eligible) : 0;
            c.Description = refusal ?? c.Description;
            return c;
        }).ToList();
        var named = quotes.FirstOrDefault(c => c.Code == code);
        return bestOffer ? quotes.Where(c => c.IsCurrentlyRedeemable).MaxBy(c => c.QuotedDiscount) ?? named : named;
    }
}
