/*
 * Receives six units of a batch-tracked product through a completed GRN. It then checks that a
 * retail trace search finds exactly one item, whose batch number is the GRN number, with quantity
 * 6 and status "In stock".
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class RetailTraceTests
{
    [Fact]
    public async Task ABatchTrackedItemIsTracedToTheGrnThatReceivedIt()
    {
        await using var api = await ApiFixture.StartAsync();
        var product = await api.AddProductAsync("Cough Syrup", 90, p => p.TrackingMode = "Batch");
        var grns = api.Client<GrnApiClient>();
        var supplier = (await grns.SaveSupplierAsync(new SupplierUpsertDto { Name = "Pharma Hub" })).Data!;
        var grn = await grns.CompleteAsync(new GrnUpsertDto
        {
            OutletId = await api.OutletIdAsync(), SupplierId = supplier.Id, Lines = [new GrnLineUpsertDto { ProductId = product.Id, Quantity = 6, UnitCost = 60 }]
        });

        // The retail client is built by hand on the named "POS.Api" HttpClient, so the owner's
        // session token has to be set as the bearer header here.
        var http = api.Http.CreateClient("POS.Api");
        http.DefaultRequestHeaders.Authorization = new("Bearer", await api.Owner.GetSessionTokenAsync());
        // The lower-case term "cough" is expected to match the product named "Cough Syrup".
        var trace = await new RetailInventoryApiClient(http).TraceAsync("cough", "Batch");

        var item = Assert.Single(trace.Data!);
        Assert.Equal((grn.Data!.GrnNumber, 6, "In stock"), (item.BatchNumber, item.Quantity, item.Status));
    }
}
