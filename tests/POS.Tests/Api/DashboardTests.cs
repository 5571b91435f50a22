/*
 * Checks that the dashboard summary counts one sale of 2 × 80 = 160 as one order. It also checks
 * for one low-stock product: the Paneer, whose stock of 3 is set against a reorder level of 2
 * before 2 are sold.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class DashboardTests
{
    [Fact]
    public async Task TheSummaryCountsTheBillsAndLowStock()
    {
        await using var api = await ApiFixture.StartAsync();
        var product = await api.AddProductAsync("Paneer", 80, p => { p.StockQuantity = 3; p.ReorderLevel = 2; });
        await api.Client<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
        {
            OutletId = await api.OutletIdAsync(), Items = [new CreateInvoiceItemDto { ProductId = product.Id, Quantity = 2, UnitPrice = 80 }], AmountPaid = 160
        });

        var summary = await api.Client<DashboardApiClient>().GetSummaryAsync();

        Assert.Equal((160m, 1, 1), (summary.Data!.TotalSales, summary.Data.TotalOrders, summary.Data.LowStockCount));
    }
}
