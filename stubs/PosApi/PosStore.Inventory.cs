// Stands in for the POS API (the real server is not in this project): stock moves and the stock ledger,
// the inventory audit log, adjustments, tax mapping, availability and the stored GRNs.
// Stock is one figure per product (or variant), not per outlet; each move records the outlet it happened at.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public sealed class GrnRecord
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public int SupplierId { get; set; }
    public string Status { get; set; } = "Draft";
    public GrnDetailDto Detail { get; set; } = new();
}

public partial class PosStore
{
    public List<StockLedgerLineDto> StockLedger { get; } = [];
    public List<InventoryAuditLogDto> InventoryAudit { get; } = [];
    public List<GrnRecord> Grns { get; } = [];

    public static string DisplayName(ProductDto product, ProductVariantDto? variant)
        => variant is null ? product.Name : $"{product.Name} - {variant.Name}";

    public void MoveStock(OutletDto outlet, ProductDto product, ProductVariantDto? variant, int delta, ReferenceType referenceType, string reference, string reason)
    {
        if (variant is null)
        {
            product.StockQuantity += delta;
        }
        else
        {
            variant.StockQuantity += delta;
            product.StockQuantity = product.Variants.Sum(v => v.StockQuantity);
        }

        StockLedger.Add(Own(new StockLedgerLineDto
        {
            Id = NextId<StockMovementDto>(), OutletId = outlet.Id, ProductId = product.Id, ProductVariantId = variant?.Id,
            DisplayName = DisplayName(product, variant),
            MovementType = referenceType == ReferenceType.ManualAdjustment ? StockMovementType.Adjustment : delta >= 0 ? StockMovementType.StockIn : StockMovementType.StockOut,
            ReferenceType = referenceType, Quantity = Math.Abs(delta),
            Reason = string.IsNullOrWhiteSpace(reference) ? reason : $"{reason} ({reference})",
            CreatedAt = DateTime.UtcNow, InQuantity = Math.Max(0, delta), OutQuantity = Math.Max(0, -delta),
            BalanceAfter = variant?.StockQuantity ?? product.StockQuantity
        }, outlet.ClientTenantId));
    }

    private void Audit(StoreUser user, ProductDto product, ProductVariantDto? variant, string action, string details)
        => InventoryAudit.Add(Own(new InventoryAuditLogDto
        {
            Id = NextId<InventoryAuditLogDto>(), ProductId = product.Id, ProductVariantId = variant?.Id, DisplayName = DisplayName(product, variant),
            Action = action, Details = details, ChangedByName = user.DisplayName, CreatedAt = DateTime.UtcNow
        }, product.ClientTenantId));

    public static IEnumerable<ProductVariantDto?> StockUnits(ProductDto product) => product.Variants.Count == 0 ? [null] : [.. product.Variants];

    private IEnumerable<InventoryProductDto> InventoryRows(StoreUser user)
        => Scoped(Products, user).SelectMany(p => StockUnits(p).Select(v => new InventoryProductDto
            {
                ProductId = p.Id, ProductVariantId = v?.Id, DisplayName = DisplayName(p, v), CategoryName = p.CategoryName,
                HsnCode = p.HsnCode, TaxRate = p.TaxRate, CessRate = p.CessRate, GstType = p.GstType, TrackStock = v?.TrackStock ?? p.TrackStock,
                Quantity = v?.StockQuantity ?? p.StockQuantity, ReorderLevel = v?.ReorderLevel ?? p.ReorderLevel, IsActive = p.IsActive && (v?.IsActive ?? true)
            }))
            .OrderBy(row => row.DisplayName);

    public InventoryOverviewDto InventoryOverview(StoreUser user)
    {
        var rows = InventoryRows(user).ToList();
        return new InventoryOverviewDto
        {
            TotalTrackedProducts = rows.Count(r => r.TrackStock),
            LowStockCount = rows.Count(r => r.TrackStock && r.IsActive && r.Quantity <= r.ReorderLevel),
            Products = rows,
            RecentMovements = Scoped(StockLedger, user).OrderByDescending(m => m.Id).Take(20).Cast<StockMovementDto>().ToList()
        };
    }

    public List<StockLedgerLineDto> Ledger(StoreUser user, int productId, int? variantId, int? outletId, DateTime? from, DateTime? to, int take)
        => Scoped(StockLedger, user)
            .Where(l => l.ProductId == productId && (variantId is null || l.ProductVariantId == variantId) && (outletId is not > 0 || l.OutletId == outletId)
                        && (from is null || l.CreatedAt >= from.Value.ToUniversalTime()) && (to is null || l.CreatedAt <= to.Value.ToUniversalTime()))
            .OrderByDescending(l => l.Id).Take(take > 0 ? take : 100).ToList();

    public List<InventoryAuditLogDto> AuditOf(StoreUser user, int take)
        => Scoped(InventoryAudit, user).OrderByDescending(a => a.Id).Take(take > 0 ? take : 100).ToList();

    public void AdjustStock(StoreUser user, InventoryAdjustmentDto request)
    {
        Validate(request);
        var outlet = Outlet(user, request.OutletId);
        var (product, variant) = CatalogItem(user, request.ProductId, request.ProductVariantId);
        if (variant is null && product.Variants.Count > 0) throw new ApiProblemException($"Choose a variant of {product.Name} to adjust.");
        var current = variant?.StockQuantity ?? product.StockQuantity;
        var delta = request.MovementType switch
        {
            StockMovementType.StockIn => request.Quantity,
            StockMovementType.StockOut => -request.Quantity,
            _ => request.Quantity - current
        };
        MoveStock(outlet, product, variant, delta, request.ReferenceType, string.Empty, request.Reason.Trim());
        Audit(user, product, variant, "Stock adjusted", $"{request.MovementType}: {current} -> {current + delta}. {request.Reason.Trim()}");
    }

    public void MapTax(StoreUser user, InventoryTaxMappingDto request)
    {
        var (product, _) = CatalogItem(user, request.ProductId, null);
        if (request.TaxRate is < 0 or > 100 || request.CessRate is < 0 or > 100) throw new ApiProblemException("Tax and cess rates must be between 0 and 100.");
        var before = $"HSN {product.HsnCode}, {product.GstType} {product.TaxRate:0.##}% + cess {product.CessRate:0.##}%";
        product.HsnCode = request.HsnCode.Trim();
        product.TaxRate = request.TaxRate;
        product.CessRate = request.CessRate;
        if (!string.IsNullOrWhiteSpace(request.GstType)) product.GstType = request.GstType.Trim();
        Audit(user, product, null, "Tax mapped", $"{before} -> HSN {product.HsnCode}, {product.GstType} {product.TaxRate:0.##}% + cess {product.CessRate:0.##}%");
    }

    public void SetAvailability(StoreUser user, InventoryAvailabilityDto request)
    {
        var (product, variant) = CatalogItem(user, request.ProductId, request.ProductVariantId);
        if (variant is null) product.IsActive = request.IsActive;
        else variant.IsActive = request.IsActive;
        if (request.IsActive) product.IsActive = true;
        Audit(user, product, variant, request.IsActive ? "Made available" : "Made unavailable", string.Empty);
    }

    public List<GrnListDto> GrnsOf(StoreUser user, string? status, string? search, int take, int? outletId, DateTime? from, DateTime? to)
    {
        var outletIds = OutletsOf(user).Select(o => o.Id).ToHashSet();
        return Grns
            .Where(g => outletIds.Contains(g.OutletId) && (outletId is not > 0 || g.OutletId == outletId)
                        && (string.IsNullOrWhiteSpace(status) || g.Status.Equals(status.Trim(), StringComparison.OrdinalIgnoreCase))
                        && (string.IsNullOrWhiteSpace(search) || new[] { g.Detail.GrnNumber, g.Detail.SupplierName, g.Detail.SupplierInvoiceNumber }
                            .Any(text => text.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)))
                        && (from is null || g.Detail.GrnDate >= from) && (to is null || g.Detail.GrnDate <= to))
            .OrderByDescending(g => g.Detail.GrnDate).ThenByDescending(g => g.Id)
            .Take(take > 0 ? take : 100)
            .Select(g => new GrnListDto { Id = g.Id }).ToList();
    }

    public GrnDetailDto Grn(StoreUser user, int id)
        => (Grns.FirstOrDefault(g => g.Id == id && OutletsOf(user).Any(o => o.Id == g.OutletId))
            ?? throw new ApiProblemException($"GRN {id} was not found.", 404, "Not found")).Detail;
}
