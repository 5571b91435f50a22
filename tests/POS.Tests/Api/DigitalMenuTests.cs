/*
 * Checks the guest digital menu: only products assigned to the table's menu are shown, and a guest
 * order reaches the table as a QR order.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class DigitalMenuTests
{
    [Fact]
    public async Task ThePublicMenuShowsTheLiveMenusItemsAndAnOrderIsPricedFromIt()
    {
        await using var api = await ApiFixture.StartAsync();
        var admin = api.Client<OwnerAdminApiClient>();
        var outletId = await api.OutletIdAsync();
        var tea = await api.AddProductAsync("Masala Tea", 30);
        await api.AddProductAsync("Staff Meal", 10);
        await admin.SaveTableAsync(new DiningTableUpsertDto { OutletId = outletId, Code = "A1" });
        var menu = await admin.SaveMenuAsync(new MenuUpsertDto { OutletId = outletId, Name = "All day", ServiceMode = "Dine In" });
        await admin.SaveMenuAssignmentsAsync(new MenuAssignmentUpsertDto { MenuId = menu.Data!.Id, ProductIds = [tea.Id] });
        // Built with no auth service, so it has no owner sign-in to send.
        var digital = new DigitalMenusApiClient(api.Http);

        // The table code is asked for in lower case, against A1 as saved.
        var shown = await digital.GetMenuAsync(outletId, "a1");
        var sent = await digital.SubmitOrderAsync(outletId, new DigitalMenuOrderRequestDto
        {
            TableCode = "A1", Items = [new UpsertTableOrderItemDto { ProductId = tea.Id, Quantity = 3, UnitPrice = 1 }]
        });

        Assert.Equal(["Masala Tea"], shown.Data!.Products.Select(p => p.Name));
        Assert.Equal("New", sent.Data!.Status);
        var table = (await api.Client<TableOrdersApiClient>().GetTablesAsync()).Data!.Single(t => t.Code == "A1");
        // The order sent 3 at a unit price of 1, yet the expected table total is 3 × 30 = 90,
        // priced from the product.
        Assert.Equal((true, 90m), (table.HasQrOrder, table.Total));
    }
}
