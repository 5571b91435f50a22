/*
 * Checks the goods-received flow: a supplier is saved, a GRN draft is completed into stock, and a
 * purchase return takes part of it back. The draft is found through the Draft-status list and
 * completed under the same Id, so its GRN number is expected to carry over.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class GrnTests
{
    [Fact]
    public async Task ACompletedGrnRaisesStockAndAPurchaseReturnLowersIt()
    {
        await using var api = await ApiFixture.StartAsync();
        var grns = api.Client<GrnApiClient>();
        var product = await api.AddProductAsync("Basmati Rice", 120);
        var supplier = (await grns.SaveSupplierAsync(new SupplierUpsertDto { Name = "Agro Traders" })).Data!;

        var draft = await grns.SaveDraftAsync(new GrnUpsertDto
        {
            OutletId = await api.OutletIdAsync(), SupplierId = supplier.Id, SupplierInvoiceNumber = "AT-77",
            Lines = [new GrnLineUpsertDto { ProductId = product.Id, Quantity = 10, UnitCost = 80, TaxRate = 5 }]
        });
        var grnId = (await grns.GetGrnsAsync(new GrnFilterDto { Status = "Draft", Take = 10 })).Data!.Single().Id;
        var completed = await grns.CompleteAsync(new GrnUpsertDto
        {
            Id = grnId, OutletId = await api.OutletIdAsync(), SupplierId = supplier.Id, SupplierInvoiceNumber = "AT-77",
            Lines = [new GrnLineUpsertDto { ProductId = product.Id, Quantity = 10, UnitCost = 80, TaxRate = 5 }]
        });
        var stockIn = (await api.Client<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(p => p.ProductId == product.Id).Quantity;
        var returned = await grns.CreatePurchaseReturnAsync(new PurchaseReturnCreateDto
        {
            GrnId = grnId, Reason = "Damaged", Lines = [new PurchaseReturnCreateLineDto { ProductId = product.Id, QuantityReturned = 3 }]
        });

        Assert.Contains((await grns.GetSuppliersAsync()).Data!, s => s.Name == "Agro Traders");
        // 10 × 80 = 800, plus 5% tax of 40, gives 840.
        Assert.Equal(840, draft.Data!.GrandTotal);
        Assert.Equal(draft.Data.GrnNumber, completed.Data!.GrnNumber);
        // The product was added with no stock set, so all 10 are expected from the completed GRN.
        Assert.Equal(10, stockIn);
        // 3 × 80 = 240 with no tax added, and stock is then expected to fall from 10 to 7.
        Assert.Equal(240, returned.Data!.TotalAmount);
        Assert.Equal(7, (await api.Client<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(p => p.ProductId == product.Id).Quantity);
        Assert.Single((await grns.GetPurchaseReturnsAsync(new PurchaseReturnFilterDto { SupplierId = supplier.Id, Take = 10 })).Data!);
    }
}
