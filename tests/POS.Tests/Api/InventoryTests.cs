/*
 * Checks valuation and ageing for one product with 4 held: cost is 4 × 200 = 800, retail is 4 ×
 * 300 = 1200 and margin is 400. A just-added product is expected in the Fresh bucket.
 */
using POS.Shared.Services;

namespace POS.Tests.Api;

public class InventoryTests
{
    [Fact]
    public async Task ValuationAndAgeingAreTakenFromTheStockHeld()
    {
        await using var api = await ApiFixture.StartAsync();
        var inventory = api.Client<InventoryApiClient>();
        var product = await api.AddProductAsync("Green Tea", 300, p => { p.PurchasePrice = 200; p.StockQuantity = 4; });

        var valuation = await inventory.GetValuationAsync();
        var ageing = await inventory.GetAgeingAsync();

        var row = valuation.Data!.Rows.Single(r => r.ProductId == product.Id);
        Assert.Equal((800m, 1200m, 400m), (row.CostValue, row.RetailValue, row.PotentialMargin));
        Assert.Equal("Fresh", ageing.Data!.Rows.Single(r => r.ProductId == product.Id).Bucket);
    }
}
