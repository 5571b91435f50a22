/*
 * Follows an order placed through the digital menu for table T5 through the external-order queue.
 * The order appears under "New", is accepted and marked "Food Ready", and is then refused a late
 * rejection. Once the table is closed it shows a close time under "Closed".
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class TableOrderTests
{
    [Fact]
    public async Task AQrOrderIsAcceptedMarkedFoodReadyAndClosedWithItsTable()
    {
        await using var api = await ApiFixture.StartAsync();
        var tables = api.Client<TableOrdersApiClient>();
        var outletId = await api.OutletIdAsync();
        var product = await api.AddProductAsync("Cold Coffee", 140);
        await api.Client<OwnerAdminApiClient>().SaveTableAsync(new DiningTableUpsertDto { OutletId = outletId, Code = "T5", Section = "Patio" });
        // No price is sent with the item, so the order total has to come from the product's price
        // of 140.
        var sent = await new DigitalMenusApiClient(api.Http).SubmitOrderAsync(outletId, new DigitalMenuOrderRequestDto
        {
            TableCode = "T5", Items = [new UpsertTableOrderItemDto { ProductId = product.Id, Quantity = 2 }]
        });

        var queued = (await tables.GetExternalOrdersAsync("New")).Data!.Single();
        var accepted = await tables.AcceptExternalAsync(queued.Id);
        var ready = await tables.MarkExternalFoodReadyAsync(queued.Id);
        // The result is kept rather than awaited away, because a rejection after the food is ready
        // must come back unsuccessful.
        var rejectLate = await tables.RejectExternalAsync(queued.Id);
        await tables.CloseAsync("T5", outletId);

        // Two units at 140 give the 280 total, and the queued order's id must match the one the
        // menu submission returned.
        Assert.Equal((sent.Data!.OrderId, 280m), (queued.Id, queued.Total));
        Assert.NotNull(accepted.Data!.AcceptedAt);
        Assert.Equal("Food Ready", ready.Data!.ExternalOrderStatus);
        Assert.False(rejectLate.IsSuccess);
        Assert.NotNull((await tables.GetExternalOrdersAsync("Closed")).Data!.Single().ClosedAt);
    }
}
