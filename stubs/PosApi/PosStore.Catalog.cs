// Stands in for the POS API (the real server is not in this project): categories, products with variants,
// units and the product bulk import.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public partial class PosStore
{
    private static readonly string[] StandardUoms = ["Pc", "Kg", "g", "L", "ml", "Box", "Pack", "Plate", "Dozen", "m"];

    public List<CategoryDto> Categories { get; } = [];
    public List<ProductDto> Products { get; } = [];

    public List<CategoryDto> CategoriesOf(StoreUser user, int? clientId, int? outletId)
        => Scoped(Categories, user, clientId)
            .Where(c => outletId is not > 0 || c.OutletId is null || c.OutletId == outletId)
            .OrderBy(c => c.ParentCategoryName).ThenBy(c => c.Name).ToList();

    public CategoryDto SaveCategory(StoreUser user, int id, CategoryUpsertDto model, int? clientId = null)
    {
        Validate(model);
        var name = model.Name?.Trim() ?? string.Empty;
        if (name.Length == 0) throw new ApiProblemException("Category name is required.");
        var tenantId = TenantOf(user, clientId ?? (model.OutletId is > 0 ? Outlet(user, model.OutletId).ClientTenantId : null));
        var category = id == 0
            ? Own(new CategoryDto { Id = NextId<CategoryDto>() }, tenantId)
            : Find(Categories, user, c => c.Id == id, $"Category {id}");
        var parent = model.ParentCategoryId is > 0 ? Find(Categories, user, c => c.Id == model.ParentCategoryId, "Parent category") : null;
        if (parent?.Id == category.Id) throw new ApiProblemException("A category cannot be its own parent.");
        category.Name = name;
        category.OutletId = model.OutletId is > 0 ? Outlet(user, model.OutletId).Id : null;
        category.ParentCategoryId = parent?.Id;
        category.ParentCategoryName = parent?.Name;
        category.IsActive = model.IsActive;
        if (id == 0) Categories.Add(category);
        foreach (var child in Categories.Where(c => c.ParentCategoryId == category.Id)) child.ParentCategoryName = category.Name;
        foreach (var product in Products.Where(p => p.CategoryId == category.Id)) product.CategoryName = category.Name;
        return category;
    }

    public void DeleteCategory(StoreUser user, int id)
    {
        var category = Find(Categories, user, c => c.Id == id, $"Category {id}");
        if (Products.Any(p => p.CategoryId == id) || Categories.Any(c => c.ParentCategoryId == id))
        {
            throw new ApiProblemException($"Category {category.Name} still has products or sub-categories.");
        }

        Categories.Remove(category);
    }

    public (ProductDto Product, ProductVariantDto? Variant) CatalogItem(StoreUser user, int productId, int? variantId)
    {
        var product = Find(Products, user, p => p.Id == productId, $"Product {productId}");
        var variant = variantId is > 0
            ? product.Variants.FirstOrDefault(v => v.Id == variantId) ?? throw new ApiProblemException($"Variant {variantId} of {product.Name} was not found.", 404, "Not found")
            : null;
        return (product, variant);
    }

    public List<ProductDto> ProductsOf(StoreUser user, string? search, int? categoryId, int? clientId, int? outletId)
        => Scoped(Products, user, clientId)
            .Where(p => outletId is not > 0 || p.OutletId is null || p.OutletId == outletId)
            .Where(p => categoryId is not > 0 || p.CategoryId == categoryId)
            .Where(p => string.IsNullOrWhiteSpace(search)
                        || new[] { p.Name, p.Barcode, p.UniversalBarcode, p.ProductCode, p.BrandName }
                            .Concat(p.Variants.SelectMany(v => new[] { v.Name, v.Barcode, v.UniversalBarcode }))
                            .Any(text => text.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)))
            .OrderBy(p => p.Name).ToList();

    public List<ProductVariantNameDto> VariantNamesOf(StoreUser user)
        => Scoped(Products, user).SelectMany(p => p.Variants).Select(v => v.Name.Trim()).Where(n => n.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
            .Select(name => new ProductVariantNameDto { Name = name }).ToList();

    public List<ProductUomDto> UomsOf(StoreUser user)
        => StandardUoms.Concat(Scoped(Products, user).Select(p => p.Uom)).Where(u => !string.IsNullOrWhiteSpace(u))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(code => new ProductUomDto { Code = code, Name = code, IsActive = true }).ToList();

    public ProductDto SaveProduct(StoreUser user, int id, ProductUpsertDto model, int? outletId = null)
    {
        Validate(model);
        var tenantId = TenantOf(user, model.ClientTenantId);
        var category = Find(Categories, user, c => c.Id == model.CategoryId, $"Category {model.CategoryId}");
        var product = id == 0
            ? Own(new ProductDto { Id = NextId<ProductDto>(), CreatedAt = DateTime.UtcNow, OutletId = outletId }, tenantId)
            : Find(Products, user, p => p.Id == id, $"Product {id}");
        var oldStock = product.Variants.Count == 0 ? product.StockQuantity : 0;
        var oldVariantStock = product.Variants.ToDictionary(v => v.Id, v => v.StockQuantity);
        product.ClientTenantId = tenantId;
        product.Name = model.Name.Trim();
        product.Barcode = model.Barcode;
        product.UniversalBarcode = model.UniversalBarcode;
        product.BrandName = model.BrandName;
        product.CompanyName = model.CompanyName;
        product.ProductCode = model.ProductCode;
        product.CategoryId = category.Id;
        product.CategoryName = category.Name;
        product.OutletId = outletId ?? category.OutletId ?? product.OutletId;
        product.FoodType = model.FoodType;
        product.KitchenDepartment = model.KitchenDepartment;
        product.Uom = model.Uom;
        product.HsnCode = model.HsnCode;
        product.PurchasePrice = model.PurchasePrice;
        product.SellingPrice = model.SellingPrice;
        product.WholesalePrice = model.WholesalePrice;
        product.SpecialPrice = model.SpecialPrice;
        product.TaxRate = model.TaxRate;
        product.CessRate = model.CessRate;
        product.GstType = model.GstType;
        product.SalesCommissionPercent = model.SalesCommissionPercent;
        product.TrackStock = model.TrackStock;
        product.TrackingMode = model.TrackingMode;
        product.ReorderLevel = model.ReorderLevel;
        product.ReorderQuantity = model.ReorderQuantity;
        product.ExpiryAlertDays = model.ExpiryAlertDays;
        product.WarrantyMonths = model.WarrantyMonths;
        product.IsQuickItem = model.IsQuickItem;
        product.IsActive = model.IsActive;
        product.Variants = model.Variants.Where(v => !string.IsNullOrWhiteSpace(v.Name)).Select(v => new ProductVariantDto
        {
            Id = v.Id > 0 && oldVariantStock.ContainsKey(v.Id) ? v.Id : NextId<ProductVariantDto>(),
            Name = v.Name.Trim(), Barcode = v.Barcode, UniversalBarcode = v.UniversalBarcode, PurchasePrice = v.PurchasePrice,
            SellingPrice = v.SellingPrice, TrackStock = v.TrackStock, StockQuantity = oldVariantStock.GetValueOrDefault(v.Id),
            ReorderLevel = v.ReorderLevel, IsDefault = v.IsDefault, IsActive = v.IsActive
        }).ToList();
        product.StockQuantity = product.Variants.Count == 0 ? oldStock : product.Variants.Sum(v => v.StockQuantity);
        if (id == 0) Products.Add(product);

        var stockOutlet = Outlet(user, product.OutletId);
        if (product.Variants.Count == 0 && model.StockQuantity != oldStock)
        {
            MoveStock(stockOutlet, product, null, model.StockQuantity - oldStock, ReferenceType.ManualAdjustment, string.Empty, id == 0 ? "Opening stock" : "Stock set on product save");
        }

        foreach (var (variant, requested) in product.Variants.Zip(model.Variants.Where(v => !string.IsNullOrWhiteSpace(v.Name))))
        {
            if (requested.StockQuantity != variant.StockQuantity)
            {
                MoveStock(stockOutlet, product, variant, requested.StockQuantity - variant.StockQuantity, ReferenceType.ManualAdjustment, string.Empty, oldVariantStock.ContainsKey(variant.Id) ? "Stock set on product save" : "Opening stock");
            }
        }

        return product;
    }

    public void DeleteProduct(StoreUser user, int id) => Products.Remove(Find(Products, user, p => p.Id == id, $"Product {id}"));

    public ProductBulkImportResultDto BulkImport(StoreUser user, ProductBulkImportRequestDto request)
    {
        var tenantId = TenantOf(user, request.ClientTenantId);
        var outletId = request.OutletId is > 0 ? Outlet(user, request.OutletId).Id : (int?)null;
        var result = new ProductBulkImportResultDto { TotalRows = request.Rows.Count };
        foreach (var row in request.Rows)
        {
            try
            {
                var variants = row.VariantRows.Count > 0
                    ? row.VariantRows.Select(v => new ProductVariantUpsertDto
                    {
                        Name = v.Name, UniversalBarcode = v.UniversalBarcode, PurchasePrice = v.PurchasePrice, SellingPrice = v.SellingPrice,
                        IsActive = v.IsActive, TrackStock = v.TrackStock, StockQuantity = v.StockQuantity, ReorderLevel = v.ReorderLevel, IsDefault = v.IsDefault
                    }).ToList()
                    : row.Variants.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select((part, index) =>
                    {
                        var parts = part.Split(':', StringSplitOptions.TrimEntries);
                        return new ProductVariantUpsertDto
                        {
                            Name = parts[0], IsDefault = index == 0, IsActive = true, TrackStock = row.TrackStock,
                            PurchasePrice = parts.Length > 2 && decimal.TryParse(parts[1], out var purchase) ? purchase : row.PurchasePrice,
                            SellingPrice = decimal.TryParse(parts.Length > 2 ? parts[2] : parts.ElementAtOrDefault(1), out var selling) ? selling : row.SellingPrice
                        };
                    }).ToList();
                var model = new ProductUpsertDto
                {
                    ClientTenantId = tenantId, Name = row.Name.Trim(), UniversalBarcode = row.UniversalBarcode, BrandName = row.BrandName,
                    CompanyName = row.CompanyName, ProductCode = row.ProductCode, CategoryId = int.MaxValue, KitchenDepartment = row.KitchenDepartment, HsnCode = row.HsnCode,
                    PurchasePrice = row.PurchasePrice, SellingPrice = row.SellingPrice > 0 ? row.SellingPrice : variants.Select(v => v.SellingPrice).DefaultIfEmpty().Max(),
                    WholesalePrice = row.WholesalePrice, SpecialPrice = row.SpecialPrice, TaxRate = row.TaxRate, CessRate = row.CessRate,
                    SalesCommissionPercent = row.SalesCommissionPercent, TrackStock = row.TrackStock, StockQuantity = row.StockQuantity,
                    ReorderLevel = row.ReorderLevel, ReorderQuantity = row.ReorderQuantity, ExpiryAlertDays = row.ExpiryAlertDays,
                    IsQuickItem = row.IsQuickItem, IsActive = row.IsActive, Variants = variants
                };
                if (row.FoodType.Length > 0) model.FoodType = row.FoodType;
                if (row.Uom.Length > 0) model.Uom = row.Uom;
                if (row.GstType.Length > 0) model.GstType = row.GstType;
                Validate(model);
                if (string.IsNullOrWhiteSpace(row.CategoryPath)) throw new ApiProblemException("Category path is required.");
                model.CategoryId = CategoryPath(user, tenantId, outletId, row.CategoryPath).Id;
                var product = SaveProduct(user, 0, model, outletId);
                result.Rows.Add(new ProductBulkImportRowResultDto { RowNumber = row.RowNumber, Success = true, Message = $"Created {product.Name}.", Product = product });
            }
            catch (ApiProblemException problem)
            {
                result.Rows.Add(new ProductBulkImportRowResultDto { RowNumber = row.RowNumber, Success = false, Message = problem.Message });
            }
        }

        result.CreatedCount = result.Rows.Count(r => r.Success);
        result.FailedCount = result.Rows.Count - result.CreatedCount;
        return result;
    }

    private CategoryDto CategoryPath(StoreUser user, int? tenantId, int? outletId, string path)
    {
        CategoryDto? parent = null;
        foreach (var name in path.Split('>', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            parent = Scoped(Categories, user, tenantId).FirstOrDefault(c => c.ParentCategoryId == parent?.Id
                                                                             && (c.OutletId is null || c.OutletId == outletId)
                                                                             && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                     ?? SaveCategory(user, 0, new CategoryUpsertDto { Name = name, OutletId = outletId, ParentCategoryId = parent?.Id, IsActive = true }, tenantId);
        }

        return parent ?? throw new ApiProblemException("Category path is required.");
    }
}
