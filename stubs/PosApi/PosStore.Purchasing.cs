// Stands in for the POS API (the real server is not in this project): suppliers, GRN drafts and completion (stock comes in
// for tracked items and the line cost becomes the item's purchase price), purchase returns against a completed GRN (stock
// goes out, at most what that GRN received less earlier returns) and purchase orders raised from reorder suggestions.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public sealed record PurchaseReturnRecord(PurchaseReturnDto Return, GrnRecord Grn, List<PurchaseReturnCreateLineDto> Lines);

public partial class PosStore
{
    private readonly Dictionary<int, GrnUpsertDto> _grnRequests = [];

    public List<SupplierDto> Suppliers { get; } = [];
    public List<PurchaseReturnRecord> PurchaseReturns { get; } = [];
    public List<PurchaseOrderDto> PurchaseOrders { get; } = [];

    private static bool SameItem(int productId, int? variantId, int otherProductId, int? otherVariantId)
        => productId == otherProductId && (variantId ?? 0) == (otherVariantId ?? 0);

    public List<SupplierDto> SuppliersOf(StoreUser user) => Scoped(Suppliers, user).OrderBy(s => s.Name).ToList();

    public SupplierDto SaveSupplier(StoreUser user, SupplierUpsertDto request)
    {
        var name = request.Name.Trim();
        if (name.Length == 0) throw new ApiProblemException("Supplier name is required.");
        var supplier = request.Id > 0 ? Find(Suppliers, user, s => s.Id == request.Id, $"Supplier {request.Id}") : Own(new SupplierDto { Id = NextId<SupplierDto>() }, TenantOf(user));
        if (Scoped(Suppliers, user).Any(s => s != supplier && s.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) throw new ApiProblemException($"Supplier {name} already exists.");
        supplier.Name = name;
        supplier.Gstin = request.Gstin.Trim().ToUpperInvariant();
        if (request.Id == 0) Suppliers.Add(supplier);
        return supplier;
    }

    public void DeleteSupplier(StoreUser user, int id)
    {
        var supplier = Find(Suppliers, user, s => s.Id == id, $"Supplier {id}");
        if (Grns.Any(g => g.SupplierId == id) || PurchaseOrders.Any(p => p.SupplierId == id)) throw new ApiProblemException($"{supplier.Name} has GRNs or purchase orders; it cannot be deleted.");
        Suppliers.Remove(supplier);
    }

    private GrnRecord GrnRecordOf(StoreUser user, int id)
        => Grns.FirstOrDefault(g => g.Id == id && OutletIdsOf(user).Contains(g.OutletId)) ?? throw new ApiProblemException($"GRN {id} was not found.", 404, "Not found");

    public GrnDetailDto SaveGrn(StoreUser user, GrnUpsertDto request, bool complete)
    {
        var outlet = Outlet(user, request.OutletId);
        var supplier = Find(Suppliers, user, s => s.Id == request.SupplierId, $"Supplier {request.SupplierId}");
        if (request.Lines.Count == 0) throw new ApiProblemException("Add at least one line to the GRN.");
        if (request.Lines.Any(l => l.Quantity <= 0 || l.UnitCost < 0 || l.TaxRate is < 0 or > 100))
        {
            throw new ApiProblemException("Each line needs a quantity above zero, a cost of zero or more and a tax rate from 0 to 100.");
        }

        var record = request.Id > 0 ? GrnRecordOf(user, request.Id) : new GrnRecord { Id = NextId<GrnRecord>() };
        if (record.Status == "Completed") throw new ApiProblemException($"{record.Detail.GrnNumber} is already completed.");
        var items = request.Lines.Select(l => (Line: l, Item: CatalogItem(user, l.ProductId, l.ProductVariantId))).ToList();
        if (items.FirstOrDefault(x => x.Item.Variant is null && x.Item.Product.Variants.Count > 0) is { Item.Product: { } parent })
        {
            throw new ApiProblemException($"Choose a variant of {parent.Name}.");
        }

        var lines = items.Select(x => new GrnLineDto
        {
            ProductName = DisplayName(x.Item.Product, x.Item.Variant), HsnCode = x.Line.HsnCode.Trim().Length > 0 ? x.Line.HsnCode.Trim() : x.Item.Product.HsnCode,
            TaxRate = x.Line.TaxRate, TaxAmount = Math.Round(x.Line.Quantity * x.Line.UnitCost * x.Line.TaxRate / 100, 2)
        }).ToList();
        var subTotal = request.Lines.Sum(l => l.Quantity * l.UnitCost);
        record.OutletId = outlet.Id;
        record.SupplierId = supplier.Id;
        record.Status = complete ? "Completed" : "Draft";
        record.Detail = new GrnDetailDto
        {
            GrnNumber = record.Detail.GrnNumber.Length > 0 ? record.Detail.GrnNumber : $"GRN-{record.Id:D6}",
            GrnDate = request.GrnDate == default ? DateTime.UtcNow : request.GrnDate, SupplierName = supplier.Name, SupplierGstin = supplier.Gstin,
            SupplierInvoiceNumber = request.SupplierInvoiceNumber.Trim(), SupplierInvoiceDate = request.SupplierInvoiceDate, OutletName = outlet.Name,
            GstType = request.GstType.Trim(), SubTotal = subTotal, TaxTotal = lines.Sum(l => l.TaxAmount), GrandTotal = subTotal + lines.Sum(l => l.TaxAmount), Lines = lines
        };
        _grnRequests[record.Id] = request;
        if (request.Id == 0) Grns.Add(record);
        foreach (var (line, (product, variant)) in items.Where(_ => complete))
        {
            if (variant?.TrackStock ?? product.TrackStock) MoveStock(outlet, product, variant, line.Quantity, ReferenceType.Purchase, record.Detail.GrnNumber, "Goods received");
            if (variant is null) product.PurchasePrice = line.UnitCost;
            else variant.PurchasePrice = line.UnitCost;
        }

        return record.Detail;
    }

    public PurchaseReturnDto CreatePurchaseReturn(StoreUser user, PurchaseReturnCreateDto request)
    {
        var grn = GrnRecordOf(user, request.GrnId);
        if (grn.Status != "Completed") throw new ApiProblemException($"{grn.Detail.GrnNumber} is not completed; only received goods can be returned.");
        if (request.Reason.Trim().Length == 0) throw new ApiProblemException("Give the reason for the return.");
        if (request.Lines.Count == 0 || request.Lines.Any(l => l.QuantityReturned <= 0)) throw new ApiProblemException("Each return line needs a quantity above zero.");
        var received = _grnRequests[grn.Id].Lines;
        var outlet = Outlet(user, grn.OutletId);
        var lines = request.Lines.Select(l =>
        {
            var (product, variant) = CatalogItem(user, l.ProductId, l.ProductVariantId);
            var source = received.Where(r => SameItem(r.ProductId, r.ProductVariantId, l.ProductId, l.ProductVariantId)).ToList();
            var returnable = source.Sum(r => r.Quantity) - PurchaseReturns.Where(p => p.Grn == grn).SelectMany(p => p.Lines)
                .Where(r => SameItem(r.ProductId, r.ProductVariantId, l.ProductId, l.ProductVariantId)).Sum(r => r.QuantityReturned);
            if (l.QuantityReturned > returnable) throw new ApiProblemException($"Only {returnable} of {DisplayName(product, variant)} can still be returned on {grn.Detail.GrnNumber}.");
            var unitCost = source[0].UnitCost;
            return (Request: l, Product: product, Variant: variant, Line: new PurchaseReturnLineDto
            {
                ProductName = product.Name, VariantName = variant?.Name, QuantityReturned = l.QuantityReturned, UnitCost = unitCost, LineTotal = l.QuantityReturned * unitCost
            });
        }).ToList();

        var id = NextId<PurchaseReturnDto>();
        var purchaseReturn = new PurchaseReturnDto
        {
            Id = id, ReturnNumber = $"PR-{id:D6}", ReturnDate = DateTime.UtcNow, GrnNumber = grn.Detail.GrnNumber, SupplierName = grn.Detail.SupplierName,
            OutletName = outlet.Name, Reason = request.Reason.Trim(), Notes = request.Notes.Trim(), ItemCount = lines.Count,
            TotalAmount = lines.Sum(l => l.Line.LineTotal), Lines = lines.Select(l => l.Line).ToList()
        };
        PurchaseReturns.Add(new PurchaseReturnRecord(purchaseReturn, grn, request.Lines));
        foreach (var line in lines.Where(l => l.Variant?.TrackStock ?? l.Product.TrackStock))
        {
            MoveStock(outlet, line.Product, line.Variant, -line.Request.QuantityReturned, ReferenceType.Purchase, purchaseReturn.ReturnNumber, "Purchase return");
        }

        return purchaseReturn;
    }

    public List<PurchaseReturnDto> PurchaseReturnsOf(StoreUser user, string? search, int take, int? outletId, int? supplierId, DateTime? from, DateTime? to)
    {
        var outletIds = OutletIdsOf(user);
        return PurchaseReturns
            .Where(p => outletIds.Contains(p.Grn.OutletId) && (outletId is not > 0 || p.Grn.OutletId == outletId) && (supplierId is not > 0 || p.Grn.SupplierId == supplierId)
                        && (string.IsNullOrWhiteSpace(search) || new[] { p.Return.ReturnNumber, p.Return.GrnNumber, p.Return.SupplierName, p.Return.Reason }
                            .Any(text => text.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)))
                        && (from is null || p.Return.ReturnDate >= from.Value.ToUniversalTime()) && (to is null || p.Return.ReturnDate <= to.Value.ToUniversalTime()))
            .OrderByDescending(p => p.Return.Id).Take(take > 0 ? take : 100).Select(p => p.Return).ToList();
    }

    public PurchaseReturnDto PurchaseReturn(StoreUser user, int id)
        => PurchaseReturns.FirstOrDefault(p => p.Return.Id == id && OutletIdsOf(user).Contains(p.Grn.OutletId))?.Return
           ?? throw new ApiProblemException($"Purchase return {id} was not found.", 404, "Not found");

    public List<PurchaseOrderDto> PurchaseOrdersOf(StoreUser user)
    {
        var outletIds = OutletIdsOf(user);
        return PurchaseOrders.Where(p => outletIds.Contains(p.OutletId)).OrderByDescending(p => p.Id).Take(50).ToList();
    }

    public PurchaseOrderDto PurchaseOrder(StoreUser user, int id)
        => PurchaseOrders.FirstOrDefault(p => p.Id == id && OutletIdsOf(user).Contains(p.OutletId))
           ?? throw new ApiProblemException($"Purchase order {id} was not found.", 404, "Not found");

    public PurchaseOrderDto CreatePurchaseOrder(StoreUser user, PurchaseOrderCreateFromReorderDto request)
    {
        Validate(request);
        request.Lines.ForEach(Validate);
        if (request.Lines.Count == 0) throw new ApiProblemException("Pick at least one reorder suggestion.");
        var outlet = Outlet(user, request.OutletId);
        var supplier = Find(Suppliers, user, s => s.Id == request.SupplierId, $"Supplier {request.SupplierId}");
        var lines = request.Lines.Select(l =>
        {
            var (product, variant) = CatalogItem(user, l.ProductId, l.ProductVariantId);
            var cost = variant?.PurchasePrice ?? product.PurchasePrice;
            return new PurchaseOrderLineDto
            {
                DisplayName = DisplayName(product, variant), CategoryName = product.CategoryName, Barcode = variant is { Barcode.Length: > 0 } ? variant.Barcode : product.Barcode,
                SuggestedQuantity = l.SuggestedQuantity, UnitCost = cost, LineTotal = cost * l.SuggestedQuantity
            };
        }).ToList();
        var id = NextId<PurchaseOrderDto>();
        var order = new PurchaseOrderDto
        {
            Id = id, PurchaseOrderNumber = $"PO-{id:D6}", OrderDate = DateTime.UtcNow, OutletId = outlet.Id, OutletName = outlet.Name, SupplierId = supplier.Id,
            SupplierName = supplier.Name, Status = "Open", Notes = request.Notes.Trim(), ItemCount = lines.Count, SuggestedQuantity = lines.Sum(l => l.SuggestedQuantity),
            EstimatedTotal = lines.Sum(l => l.LineTotal), Lines = lines
        };
        PurchaseOrders.Add(order);
        return order;
    }

    public void CancelPurchaseOrder(StoreUser user, int id)
    {
        var order = PurchaseOrder(user, id);
        if (order.Status == "Cancelled") throw new ApiProblemException($"{order.PurchaseOrderNumber} is already cancelled.");
        order.Status = "Cancelled";
    }

    private GrnRecord? LastReceipt(int productId, int? variantId)
        => Grns.Where(g => g.Status == "Completed" && _grnRequests.GetValueOrDefault(g.Id)?.Lines.Any(l => SameItem(l.ProductId, l.ProductVariantId, productId, variantId)) == true)
            .MaxBy(g => (g.Detail.GrnDate, g.Id));
}
