// Stands in for the POS API (the real server is not in this project): the public digital menu of an outlet (its active
// products; when the outlet has live menus, only the items those menus assign), QR orders sent from it (items priced from
// the menu, added to the table's running order as a "New" QR order) and the external-order queue the staff work through:
// accept or reject a new order, mark an accepted one food ready; closing the table closes its queue entry.
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    public List<DigitalOrderQueueItemDto> ExternalOrders { get; } = [];

    private OutletDto PublicOutlet(int outletId)
        => Outlets.FirstOrDefault(o => o.Id == outletId && o.IsActive) ?? throw new ApiProblemException($"Outlet {outletId} was not found.", 404, "Not found");

    private AdminDiningTableDto PublicTable(OutletDto outlet, string tableCode)
        => DiningTables.FirstOrDefault(t => t.IsActive && t.OutletId == outlet.Id && t.Code.Equals(tableCode.Trim(), StringComparison.OrdinalIgnoreCase))
           ?? throw new ApiProblemException($"Table {tableCode} was not found at {outlet.Name}.", 404, "Not found");

    public DigitalMenuDto DigitalMenu(int outletId, string? tableCode)
    {
        var outlet = PublicOutlet(outletId);
        var table = string.IsNullOrWhiteSpace(tableCode) ? null : PublicTable(outlet, tableCode);
        var live = Menus.Where(m => m.OutletId == outlet.Id && m.IsActive && _menuAssignments.ContainsKey(m.Id)).Select(m => _menuAssignments[m.Id]).ToList();
        var products = Products
            .Where(p => p.ClientTenantId == outlet.ClientTenantId && p.IsActive && (p.OutletId is null || p.OutletId == outlet.Id) && (live.Count == 0 || live.Any(a => OnMenu(a, p))))
            .OrderBy(p => p.Name).Select(p =>
            {
                var shown = Copy<ProductDto>(p);
                shown.PurchasePrice = 0;
                shown.Variants = shown.Variants.Where(v => v.IsActive).ToList();
                shown.Variants.ForEach(v => v.PurchasePrice = 0);
                return shown;
            }).ToList();
        var categoryIds = products.Select(p => p.CategoryId).ToHashSet();
        return new DigitalMenuDto
        {
            OutletId = outlet.Id, OutletName = outlet.Name, TableCode = table?.Code ?? string.Empty, Products = products,
            Categories = Categories.Where(c => categoryIds.Contains(c.Id)).OrderBy(c => c.Name).ToList()
        };
    }

    private DigitalOrderQueueItemDto QueueEntry(TableOrderDto order)
    {
        var entry = ExternalOrders.FirstOrDefault(e => e.Id == order.Id);
        if (entry is null) ExternalOrders.Add(entry = new DigitalOrderQueueItemDto { Id = order.Id, StartedAt = order.StartedAt });
        entry.OutletId = order.OutletId;
        entry.TableCode = order.TableCode;
        entry.TableSection = order.TableSection;
        entry.Token = order.Token;
        entry.OrderSource = order.OrderSource;
        entry.ExternalOrderStatus = order.ExternalOrderStatus;
        entry.AcceptedAt = order.AcceptedAt;
        entry.RejectedAt = order.RejectedAt;
        entry.ItemCount = order.Items.Sum(i => i.Quantity);
        entry.Total = OrderTotal(order);
        entry.AssignedTo = order.AssignedTo;
        entry.UpdatedAt = DateTime.UtcNow;
        entry.Items = order.Items.ToList();
        return entry;
    }

    public DigitalMenuOrderResultDto SubmitDigitalOrder(int outletId, DigitalMenuOrderRequestDto request)
    {
        var outlet = PublicOutlet(outletId);
        var table = PublicTable(outlet, request.TableCode);
        var menu = DigitalMenu(outlet.Id, table.Code).Products;
        var lines = request.Items.Where(i => i.Quantity > 0).Select(i =>
        {
            var product = menu.FirstOrDefault(p => p.Id == i.ProductId) ?? throw new ApiProblemException($"Product {i.ProductId} is not on the menu.");
            var variant = i.ProductVariantId is > 0
                ? product.Variants.FirstOrDefault(v => v.Id == i.ProductVariantId) ?? throw new ApiProblemException($"Variant {i.ProductVariantId} of {product.Name} is not on the menu.")
                : null;
            return new TableOrderItemDto
            {
                ProductId = product.Id, ProductVariantId = variant?.Id, ProductName = product.Name, VariantName = variant?.Name, Quantity = i.Quantity,
                UnitPrice = variant is { SellingPrice: > 0 } ? variant.SellingPrice : product.SellingPrice
            };
        }).ToList();
        if (lines.Count == 0) throw new ApiProblemException("Add at least one item to the order.");

        var order = OrderAt(table);
        foreach (var line in lines)
        {
            var same = order.Items.FirstOrDefault(i => i.ProductId == line.ProductId && i.ProductVariantId == line.ProductVariantId && i.UnitPrice == line.UnitPrice);
            if (same is null) order.Items.Add(line);
            else same.Quantity += line.Quantity;
        }

        order.OrderSource = "QR";
        order.ExternalOrderStatus = "New";
        order.AcceptedAt = order.RejectedAt = null;
        QueueEntry(order);
        return new DigitalMenuOrderResultDto { OrderId = order.Id, Token = order.Token, Status = order.ExternalOrderStatus, Message = $"Order {order.Token} sent to {outlet.Name}." };
    }

    public List<DigitalOrderQueueItemDto> ExternalOrdersOf(StoreUser user, string? status, int take)
    {
        var outletIds = OutletIdsOf(user);
        return ExternalOrders.Where(e => outletIds.Contains(e.OutletId) && (string.IsNullOrWhiteSpace(status) || e.ExternalOrderStatus.Equals(status.Trim(), StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(e => e.UpdatedAt).Take(take > 0 ? take : 200).ToList();
    }

    public TableOrderDto ExternalOrder(StoreUser user, int orderId)
        => TableOrders.FirstOrDefault(o => o.Id == orderId && OutletIdsOf(user).Contains(o.OutletId)) ?? throw new ApiProblemException($"Order {orderId} was not found.", 404, "Not found");

    public TableOrderDto ExternalOrderAt(StoreUser user, string tableCode)
    {
        var table = Table(user, tableCode, null);
        return TableOrders.FirstOrDefault(o => o.DiningTableId == table.Id) ?? throw new ApiProblemException($"Table {table.Code} has no order.", 404, "Not found");
    }

    public TableOrderDto SetExternalStatus(TableOrderDto order, string status)
    {
        if (order.OrderSource == "POS") throw new ApiProblemException($"Table {order.TableCode} has no QR order.");
        var from = status == "Food Ready" ? "Accepted" : "New";
        if (order.ExternalOrderStatus != from)
        {
            throw new ApiProblemException($"The QR order on table {order.TableCode} is {order.ExternalOrderStatus.ToLowerInvariant()}; only a {from.ToLowerInvariant()} order can be marked {status.ToLowerInvariant()}.");
        }

        order.ExternalOrderStatus = status;
        if (status == "Accepted") order.AcceptedAt = DateTime.UtcNow;
        if (status == "Rejected") order.RejectedAt = DateTime.UtcNow;
        QueueEntry(order);
        return order;
    }

    private void CloseExternalOrders(int diningTableId)
    {
        foreach (var entry in ExternalOrders.Where(e => e.ClosedAt is null && TableOrders.Any(o => o.Id == e.Id && o.DiningTableId == diningTableId)))
        {
            entry.ClosedAt = entry.UpdatedAt = DateTime.UtcNow;
            entry.ExternalOrderStatus = "Closed";
        }
    }
}
