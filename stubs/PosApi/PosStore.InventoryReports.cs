// Stands in for the POS API (the real server is not in this project): inventory valuation, ageing and reorder suggestions
// over the stock-tracked items and the stock ledger, and the retail trace of serial- or batch-tracked items (batch = the
// GRN that last received the item; the trace looks at the signed-in user's workspace).
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public partial class PosStore
{
    private IEnumerable<(ProductDto Product, ProductVariantDto? Variant, int Quantity, decimal Cost, decimal Price)> TrackedUnits(IEnumerable<ProductDto> products)
        => products.SelectMany(p => StockUnits(p).Select(v => (Product: p, Variant: v)))
            .Where(x => x.Variant?.TrackStock ?? x.Product.TrackStock)
            .Select(x => (x.Product, x.Variant, x.Variant?.StockQuantity ?? x.Product.StockQuantity, x.Variant?.PurchasePrice ?? x.Product.PurchasePrice,
                x.Variant is { SellingPrice: > 0 } ? x.Variant.SellingPrice : x.Product.SellingPrice))
            .OrderBy(x => DisplayName(x.Product, x.Variant));

    public InventoryValuationDto Valuation(StoreUser user)
    {
        var rows = TrackedUnits(Scoped(Products, user)).Select(x => new InventoryValuationRowDto
        {
            ProductId = x.Product.Id, ProductVariantId = x.Variant?.Id, DisplayName = DisplayName(x.Product, x.Variant), CategoryName = x.Product.CategoryName,
            Quantity = x.Quantity, PurchasePrice = x.Cost, SellingPrice = x.Price, CostValue = x.Quantity * x.Cost, RetailValue = x.Quantity * x.Price,
            PotentialMargin = x.Quantity * (x.Price - x.Cost)
        }).ToList();
        return new InventoryValuationDto
        {
            TotalItems = rows.Count, TotalQuantity = rows.Sum(r => r.Quantity), TotalCostValue = rows.Sum(r => r.CostValue),
            TotalRetailValue = rows.Sum(r => r.RetailValue), TotalPotentialMargin = rows.Sum(r => r.PotentialMargin), Rows = rows,
            Categories = rows.GroupBy(r => r.CategoryName).Select(g => new InventoryValuationCategoryDto
            {
                CategoryName = g.Key, ItemCount = g.Count(), Quantity = g.Sum(r => r.Quantity), CostValue = g.Sum(r => r.CostValue),
                RetailValue = g.Sum(r => r.RetailValue), PotentialMargin = g.Sum(r => r.PotentialMargin)
            }).OrderByDescending(c => c.CostValue).ToList()
        };
    }

    public InventoryAgeingReportDto Ageing(StoreUser user)
    {
        var now = DateTime.UtcNow;
        var ledger = Scoped(StockLedger, user).ToList();
        var rows = TrackedUnits(Scoped(Products, user)).Where(x => x.Quantity > 0).Select(x =>
        {
            var moves = ledger.Where(l => SameItem(l.ProductId, l.ProductVariantId, x.Product.Id, x.Variant?.Id)).ToList();
            var sales = moves.Where(l => l.ReferenceType == ReferenceType.Invoice).ToList();
            var lastSold = sales.Select(l => (DateTime?)l.CreatedAt).Max();
            var lastReceived = moves.Where(l => l.ReferenceType == ReferenceType.Purchase && l.InQuantity > 0).Select(l => (DateTime?)l.CreatedAt).Max();
            var days = (int)(now - (lastSold ?? lastReceived ?? x.Product.CreatedAt)).TotalDays;
            return new InventoryAgeingRowDto
            {
                ProductId = x.Product.Id, ProductVariantId = x.Variant?.Id, DisplayName = DisplayName(x.Product, x.Variant), CategoryName = x.Product.CategoryName,
                Barcode = x.Variant is { Barcode.Length: > 0 } ? x.Variant.Barcode : x.Product.Barcode, BrandName = x.Product.BrandName, CompanyName = x.Product.CompanyName,
                ProductCode = x.Product.ProductCode, Uom = x.Product.Uom, HsnCode = x.Product.HsnCode, TaxRate = x.Product.TaxRate, GstType = x.Product.GstType,
                ExpiryAlertDays = x.Product.ExpiryAlertDays, Quantity = x.Quantity, PurchasePrice = x.Cost, StockValue = x.Quantity * x.Cost,
                LastSoldAt = lastSold, LastReceivedAt = lastReceived, DaysSinceLastSale = days,
                QuantitySold30Days = sales.Where(l => l.CreatedAt >= now.AddDays(-30)).Sum(l => l.OutQuantity),
                QuantitySold90Days = sales.Where(l => l.CreatedAt >= now.AddDays(-90)).Sum(l => l.OutQuantity),
                Bucket = days <= 30 ? "Fresh" : days <= 60 ? "Watch" : days <= 90 ? "Slow" : "Dormant",
                Recommendation = days > 90 ? "Dormant: clear with an offer or return to the supplier." : days > 30 ? "Slow moving: hold reorders." : "Moving: keep stocked."
            };
        }).ToList();
        return new InventoryAgeingReportDto
        {
            TotalItems = rows.Count, DormantItems = rows.Count(r => r.DaysSinceLastSale > 90), SlowMovingItems = rows.Count(r => r.DaysSinceLastSale is > 30 and <= 90),
            DormantStockValue = rows.Where(r => r.DaysSinceLastSale > 90).Sum(r => r.StockValue),
            SlowMovingStockValue = rows.Where(r => r.DaysSinceLastSale is > 30 and <= 90).Sum(r => r.StockValue), Rows = rows,
            Buckets = rows.GroupBy(r => r.Bucket).OrderBy(g => g.Min(r => r.DaysSinceLastSale)).Select(g => new InventoryAgeingBucketDto
            {
                Bucket = g.Key, ItemCount = g.Count(), Quantity = g.Sum(r => r.Quantity), StockValue = g.Sum(r => r.StockValue)
            }).ToList()
        };
    }

    public InventoryReorderReportDto ReorderReport(StoreUser user)
    {
        var rows = TrackedUnits(Scoped(Products, user).Where(p => p.IsActive))
            .Select(x => (Unit: x, Level: x.Variant?.ReorderLevel ?? x.Product.ReorderLevel))
            .Where(x => (x.Unit.Variant?.IsActive ?? true) && x.Level > 0 && x.Unit.Quantity <= x.Level)
            .Select(x =>
            {
                var supplier = LastReceipt(x.Unit.Product.Id, x.Unit.Variant?.Id) is { } grn ? Suppliers.FirstOrDefault(s => s.Id == grn.SupplierId) : null;
                var suggested = x.Unit.Product.ReorderQuantity > 0 ? x.Unit.Product.ReorderQuantity : 2 * x.Level - x.Unit.Quantity;
                return new InventoryReorderRowDto
                {
                    ProductId = x.Unit.Product.Id, ProductVariantId = x.Unit.Variant?.Id, DisplayName = DisplayName(x.Unit.Product, x.Unit.Variant),
                    CategoryName = x.Unit.Product.CategoryName, SupplierId = supplier?.Id, SupplierName = supplier?.Name ?? "No supplier yet", Quantity = x.Unit.Quantity,
                    ReorderLevel = x.Level, SuggestedQuantity = suggested, EstimatedPurchaseCost = suggested * x.Unit.Cost, Priority = x.Unit.Quantity <= 0 ? "Urgent" : x.Unit.Quantity * 2 <= x.Level ? "High" : "Watch"
                };
            }).OrderByDescending(r => r.Priority == "Urgent").ThenBy(r => r.DisplayName).ToList();
        return new InventoryReorderReportDto
        {
            TotalSuggestedItems = rows.Count, UrgentItems = rows.Count(r => r.Priority == "Urgent"), SuggestedOrderQuantity = rows.Sum(r => r.SuggestedQuantity),
            EstimatedPurchaseCost = rows.Sum(r => r.EstimatedPurchaseCost), Rows = rows,
            SupplierGroups = rows.GroupBy(r => (r.SupplierId, r.SupplierName)).Select(g => new InventoryReorderSupplierGroupDto
            {
                SupplierId = g.Key.SupplierId, SupplierName = g.Key.SupplierName, ItemCount = g.Count(), SuggestedOrderQuantity = g.Sum(r => r.SuggestedQuantity),
                EstimatedPurchaseCost = g.Sum(r => r.EstimatedPurchaseCost), UrgentItems = g.Count(r => r.Priority == "Urgent")
            }).OrderByDescending(g => g.EstimatedPurchaseCost).ToList()
        };
    }

    public List<RetailTraceItemDto> RetailTrace(StoreUser user, string? search, string? mode)
    {
        var text = search?.Trim() ?? string.Empty;
        return Scoped(Products, user)
            .Where(p => p.TrackingMode.Trim().Length > 0 && !p.TrackingMode.Trim().Equals("None", StringComparison.OrdinalIgnoreCase)
                        && (string.IsNullOrWhiteSpace(mode) || p.TrackingMode.Trim().Equals(mode.Trim(), StringComparison.OrdinalIgnoreCase)))
            .SelectMany(p => StockUnits(p).Select(v => (Product: p, Variant: v, Batch: LastReceipt(p.Id, v?.Id)?.Detail.GrnNumber ?? string.Empty)))
            .Where(x => text.Length == 0 || new[] { DisplayName(x.Product, x.Variant), x.Product.Barcode, x.Variant?.Barcode ?? string.Empty, x.Product.ProductCode, x.Batch }
                .Any(value => value.Contains(text, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(x => DisplayName(x.Product, x.Variant))
            .Select((x, index) =>
            {
                var quantity = x.Variant?.StockQuantity ?? x.Product.StockQuantity;
                return new RetailTraceItemDto
                {
                    Id = index + 1, ProductId = x.Product.Id, ProductVariantId = x.Variant?.Id, ProductName = x.Product.Name, VariantName = x.Variant?.Name,
                    TrackingMode = x.Product.TrackingMode.Trim(), BatchNumber = x.Batch, Quantity = quantity, Status = quantity > 0 ? "In stock" : "Sold out"
                };
            }).ToList();
    }
}
