/*
 * Checks coupon quotes against coupons the owner saved. Also checks that a currency the API
 * refuses to save does not replace the one shown.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class OwnerAdminTests
{
    [Fact]
    public async Task CouponQuoteAppliesTheCouponsValueAndRefusesAnExpiredCoupon()
    {
        await using var api = await ApiFixture.StartAsync();
        var admin = api.Client<OwnerAdminApiClient>();
        var outletId = await api.OutletIdAsync();
        await admin.SaveDiscountCouponAsync(new DiscountCouponUpsertDto { Code = "save50", Name = "Fifty off", Value = 50, MinimumSubtotal = 200 });
        await admin.SaveDiscountCouponAsync(new DiscountCouponUpsertDto
        {
            Code = "OLD10", Name = "Old offer", DiscountType = "Percent", Value = 10, StartsAt = DateTime.UtcNow.AddDays(-10), ExpiresAt = DateTime.UtcNow.AddDays(-1)
        });

        // Saved as save50 and quoted as SAVE50. The 300 subtotal meets the 200 minimum, so the
        // full 50 is expected off.
        var applied = await admin.QuoteCouponRedemptionAsync(new CouponRedemptionQuoteDto { OutletId = outletId, Code = "SAVE50", SubTotal = 300 });
        // OLD10 expired a day ago, so it is expected to be not redeemable, with no discount.
        var expired = await admin.QuoteCouponRedemptionAsync(new CouponRedemptionQuoteDto { OutletId = outletId, Code = "OLD10", SubTotal = 300 });
        // The test takes an outlet id 100 past the owner's first one to not exist, so the call is
        // expected to fail.
        var refused = await admin.QuoteCouponRedemptionAsync(new CouponRedemptionQuoteDto { OutletId = outletId + 100, Code = "SAVE50", SubTotal = 300 });

        Assert.True(applied.Data!.IsCurrentlyRedeemable);
        Assert.Equal(50, applied.Data.QuotedDiscount);
        Assert.False(expired.Data!.IsCurrentlyRedeemable);
        Assert.Equal(0, expired.Data.QuotedDiscount);
        Assert.Contains("expired", expired.Data.Description);
        Assert.False(refused.IsSuccess);
        Assert.Contains($"Outlet {outletId + 100} was not found.", refused.ErrorMessage);
    }

    [Fact]
    public async Task A_currency_the_api_refuses_to_save_leaves_the_stored_currency_shown()
    {
        await using var api = await ApiFixture.StartAsync();
        var currency = new CurrencyDisplayService(api.Client<OwnerAdminApiClient>());
        await currency.SaveAsync("USD");

        // XYZ is expected to be refused, and formatting is then expected to still use the saved
        // USD.
        await currency.SaveAsync("XYZ");

        Assert.Equal("$1,250.00", currency.Format(1250));
    }
}
