/*
 * Opens a shift with 500 in cash, bills a 250 cash sale in it, and closes it with 740 counted. It
 * then checks the expected cash and the variance, that the shift reads Closed, and that the outlet
 * no longer reports an open shift.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class ShiftTests
{
    [Fact]
    public async Task AShiftOpenedThenClosedReportsItsExpectedCash()
    {
        await using var api = await ApiFixture.StartAsync();
        var shifts = api.Client<ShiftsApiClient>();
        var outletId = await api.OutletIdAsync();
        var product = await api.AddProductAsync("Masala Dosa", 125, p => p.TrackStock = false);
        var opened = await shifts.OpenAsync(new OpenShiftDto { OutletId = outletId, OpeningCash = 500 });
        await api.Client<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
        {
            OutletId = outletId, Items = [new CreateInvoiceItemDto { ProductId = product.Id, Quantity = 2, UnitPrice = 125 }],
            Payments = [new CreateInvoicePaymentDto { Amount = 250, Method = POS.Shared.Enums.PaymentMethod.Cash }]
        });

        var closed = await shifts.CloseAsync(new CloseShiftDto { ShiftId = opened.Data!.Id!.Value, CountedCash = 740 });

        // Expected cash is the opening 500 plus the 250 cash payment, which gives 750. The
        // variance is counted minus expected: 740 − 750 = −10.
        Assert.Equal(750, closed.Data!.ExpectedCash);
        Assert.Equal(-10, closed.Data.CashVariance);
        Assert.Equal("Closed", (await shifts.GetByIdAsync(opened.Data.Id.Value)).Data!.Status);
        Assert.False((await shifts.GetCurrentAsync(outletId)).Data!.HasOpenShift);
    }
}
