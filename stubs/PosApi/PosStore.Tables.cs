// Stands in for the POS API (the real server is not in this project): dining tables, their running orders,
// parked bills (counter drafts) and the captain device sync.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public partial class PosStore
{
    public List<AdminDiningTableDto> DiningTables { get; } = [];
    public List<TableOrderDto> TableOrders { get; } = [];
    public List<ParkedBillDto> ParkedBills { get; } = [];

    public CaptainSyncResultDto CaptainSync(CaptainSyncRequestDto request)
    {
        var code = request.SyncCode?.Trim() ?? string.Empty;
        var outlet = Outlets.FirstOrDefault(o => o.IsActive && code.Length > 0 && o.CaptainSyncCode.Equals(code, StringComparison.OrdinalIgnoreCase))
                     ?? throw new ApiProblemException("Invalid outlet sync code.");
        return new CaptainSyncResultDto
        {
            SyncCode = outlet.CaptainSyncCode, OutletId = outlet.Id, ClientTenantId = outlet.ClientTenantId,
            OutletName = outlet.Name, ServerHint = request.ServerHint ?? string.Empty
        };
    }

    public List<DiningTableDto> TablesOf(StoreUser user)
    {
        var outletIds = OutletsOf(user).Select(o => o.Id).ToHashSet();
        var now = DateTime.UtcNow;
        return DiningTables.Where(t => t.IsActive && outletIds.Contains(t.OutletId)).OrderBy(t => t.OutletId).ThenBy(t => t.Section).ThenBy(t => t.Code)
            .Select(table =>
            {
                var order = TableOrders.FirstOrDefault(o => o.DiningTableId == table.Id);
                return new DiningTableDto
                {
                    Id = table.Id, Code = table.Code, Section = table.Section, OutletId = table.OutletId, ActiveOrderId = order?.Id,
                    Status = order is null ? DiningTableStatus.Blank : order.Items.Count == 0 ? DiningTableStatus.Running : DiningTableStatus.RunningKot,
                    ElapsedMinutes = order is null ? 0 : (int)(now - order.StartedAt).TotalMinutes,
                    Total = order is null ? 0 : OrderTotal(order),
                    Token = order?.Token,
                    OrderSource = order?.OrderSource ?? "POS",
                    HasQrOrder = order is not null && order.OrderSource != "POS",
                    ExternalOrderStatus = order?.ExternalOrderStatus ?? string.Empty,
                    AcceptedAt = order?.AcceptedAt,
                    RejectedAt = order?.RejectedAt,
                    Items = order?.Items ?? []
                };
            }).ToList();
    }

    public static decimal OrderTotal(TableOrderDto order)
        => Math.Max(0, order.Items.Sum(i => i.Quantity * i.UnitPrice) - order.Discount + order.Tax);

    public AdminDiningTableDto Table(StoreUser user, string tableCode, int? outletId)
    {
        var outletIds = outletId is > 0 ? [Outlet(user, outletId).Id] : OutletsOf(user).Select(o => o.Id).ToList();
        return DiningTables.FirstOrDefault(t => t.IsActive && outletIds.Contains(t.OutletId) && t.Code.Equals(tableCode.Trim(), StringComparison.OrdinalIgnoreCase))
               ?? throw new ApiProblemException($"Table {tableCode} was not found.", 404, "Not found");
    }

    public TableOrderDto OpenTableOrder(StoreUser user, string tableCode, int? outletId) => OrderAt(Table(user, tableCode, outletId));

    public TableOrderDto OrderAt(AdminDiningTableDto table)
    {
        var order = TableOrders.FirstOrDefault(o => o.DiningTableId == table.Id);
        if (order is null)
        {
            var outlet = Outlets.First(o => o.Id == table.OutletId);
            order = new TableOrderDto
            {
                Id = NextId<TableOrderDto>(), DiningTableId = table.Id, OutletId = outlet.Id, OutletName = outlet.Name,
                TableCode = table.Code, TableSection = table.Section, Token = NextSeriesToken(outlet, kot: true), StartedAt = DateTime.UtcNow
            };
            TableOrders.Add(order);
        }

        return order;
    }

    public TableOrderDto SaveTableOrder(StoreUser user, string tableCode, int? outletId, UpsertTableOrderDto request)
    {
        var order = OpenTableOrder(user, tableCode, outletId);
        order.CustomerId = request.CustomerId;
        order.ServiceMode = request.ServiceMode;
        order.AssignedTo = request.AssignedTo;
        order.AssignedRole = request.AssignedRole;
        order.AssignedStaffUserId = request.AssignedStaffUserId;
        order.AssignedStaffName = request.AssignedStaffName;
        order.Discount = request.Discount;
        order.Tax = request.Tax;
        order.AmountPaid = request.AmountPaid;
        order.IsSalesReturn = request.IsSalesReturn;
        order.Items = request.Items.Where(i => i.Quantity > 0).Select(i =>
        {
            var (product, variant) = CatalogItem(user, i.ProductId, i.ProductVariantId);
            return new TableOrderItemDto
            {
                ProductId = product.Id, ProductVariantId = variant?.Id, ProductName = product.Name, VariantName = variant?.Name,
                Quantity = i.Quantity, UnitPrice = i.UnitPrice
            };
        }).ToList();
        return order;
    }

    public void CloseTableOrder(StoreUser user, string tableCode, int? outletId)
    {
        var table = Table(user, tableCode, outletId);
        CloseExternalOrders(table.Id);
        TableOrders.RemoveAll(o => o.DiningTableId == table.Id);
    }

    public List<ParkedBillDto> ParkedBillsOf(StoreUser user, int outletId)
    {
        var outlet = Outlet(user, outletId);
        return ParkedBills.Where(b => b.OutletId == outlet.Id && b.Status == "Open" && !b.IsExpired).OrderByDescending(b => b.ParkedAt).ToList();
    }

    public void DeleteParkedBill(StoreUser user, Guid id)
    {
        if (ParkedBills.RemoveAll(b => b.Id == id && OutletsOf(user).Any(o => o.Id == b.OutletId)) == 0)
            throw new ApiProblemException("Parked bill was not found.", 404, "Not found");
    }

    public ParkedBillDto SaveParkedBill(StoreUser user, Guid? id, UpsertParkedBillDto request)
    {
        var bill = id is null
            ? new ParkedBillDto { Id = Guid.NewGuid() }
            : ParkedBills.FirstOrDefault(b => b.Id == id && OutletsOf(user).Any(o => o.Id == b.OutletId))
              ?? throw new ApiProblemException("Parked bill was not found.", 404, "Not found");
        if (bill.Status != "Open") throw new ApiProblemException($"Parked bill {bill.Token} is already {bill.Status.ToLowerInvariant()}.");
        var outlet = Outlet(user, request.OutletId);
        bill.OutletId = outlet.Id;
        bill.Token = request.Token.Trim().Length > 0 ? request.Token.Trim() : bill.Token.Length > 0 ? bill.Token : NextSeriesToken(outlet, kot: true);
        bill.CustomerId = request.CustomerId;
        bill.CustomerName = request.CustomerName;
        bill.ServiceMode = request.ServiceMode;
        bill.TableCode = request.TableCode;
        bill.AssignedTo = request.AssignedTo;
        bill.AssignedRole = request.AssignedRole;
        bill.AssignedStaffUserId = request.AssignedStaffUserId;
        bill.AssignedStaffName = request.AssignedStaffName;
        bill.HoldReason = request.HoldReason;
        bill.HeldByUserId = user.Id;
        bill.HeldByStaffUserId = user.StaffUserId;
        bill.HeldByName = user.DisplayName;
        bill.PaymentMethod = request.PaymentMethod;
        bill.Discount = request.Discount;
        bill.Tax = request.Tax;
        bill.AmountPaid = request.AmountPaid;
        bill.IsSalesReturn = request.IsSalesReturn;
        bill.StartedAt = request.StartedAt != default ? request.StartedAt : bill.StartedAt != default ? bill.StartedAt : DateTime.UtcNow;
        bill.ParkedAt = DateTime.UtcNow;
        bill.Items = request.Items.Where(i => i.Quantity > 0).Select(i =>
        {
            var (product, variant) = CatalogItem(user, i.ProductId, i.ProductVariantId);
            return new ParkedBillItemDto
            {
                ProductId = product.Id, ProductVariantId = variant?.Id, ProductName = product.Name, VariantName = variant?.Name,
                Quantity = i.Quantity, UnitPrice = i.UnitPrice
            };
        }).ToList();
        if (id is null) ParkedBills.Add(bill);
        return bill;
    }
}
