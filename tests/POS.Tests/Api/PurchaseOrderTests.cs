/*
 * Runs against a started API and checks a purchase order raised from a reorder suggestion. A stock
 * of 2 against a reorder level of 5 is what puts the product into the suggestions. The test then
 * checks that the order carries an estimated total, shows up among recent orders, and reads as
 * Cancelled after the cancel call.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class PurchaseOrderTests
{
    [Fact]
    public async Task AnOrderRaisedFromReorderSuggestionsIsListedAndCanBeCancelled()
    {
        await using var api = await ApiFixture.StartAsync();
        var orders = api.Client<PurchaseOrderApiClient>();
        var product = await api.AddProductAsync("Olive Oil", 650, p => { p.PurchasePrice = 500; p.StockQuantity = 2; p.ReorderLevel = 5; p.ReorderQuantity = 12; });
        var supplier = (await api.Client<GrnApiClient>().SaveSupplierAsync(new SupplierUpsertDto { Name = "Oil Mart" })).Data!;
        var suggestion = (await api.Client<InventoryApiClient>().GetReorderSuggestionsAsync()).Data!.Rows.Single(r => r.ProductId == product.Id);

        var created = await orders.CreateFromReorderAsync(new PurchaseOrderCreateFromReorderDto
        {
            OutletId = await api.OutletIdAsync(), SupplierId = supplier.Id,
            Lines = [new PurchaseOrderReorderLineDto { ProductId = suggestion.ProductId, SuggestedQuantity = suggestion.SuggestedQuantity }]
        });
        await orders.CancelAsync(created.Data!.Id);

        // The expected 6000 is 12 × 500: the reorder quantity times the purchase price, not the
        // 650 selling price. That figure needs the suggested quantity sent back to equal the
        // reorder quantity of 12.
        Assert.Equal(12 * 500, created.Data.EstimatedTotal);
        Assert.Contains((await orders.GetRecentAsync()).Data!, o => o.Id == created.Data.Id);
        Assert.Equal("Cancelled", (await orders.GetAsync(created.Data.Id)).Data!.Status);
    }
}
