/*
 * Product create and edit payloads plus their read-side counterparts. ProductUpsertDto and
 * ProductVariantUpsertDto are what a caller sends, and ProductDto and ProductVariantDto are what
 * is returned. Limits on the upsert type are DataAnnotations attributes, which only take effect
 * when a validator such as ASP.NET Core model validation runs them; the read types carry none.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class ProductUpsertDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }

    /// <summary>
    /// Required rejects null, empty and whitespace-only names, so the string.Empty default fails
    /// validation.
    /// </summary>
    [Required, StringLength(140)]
    public string Name { get; set; } = string.Empty;

    [StringLength(64)]
    public string Barcode { get; set; } = string.Empty;
    [StringLength(64)]
    public string UniversalBarcode { get; set; } = string.Empty;

    [StringLength(80)]
    public string BrandName { get; set; } = string.Empty;

    [StringLength(120)]
    public string CompanyName { get; set; } = string.Empty;

    [StringLength(60)]
    public string ProductCode { get; set; } = string.Empty;

    /// <summary>
    /// The range starts at 1, so the default 0 fails and a category must be set.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int CategoryId { get; set; }

    [StringLength(30)]
    public string FoodType { get; set; } = "Not specified";

    [StringLength(80)]
    public string KitchenDepartment { get; set; } = string.Empty;

    [StringLength(30)]
    public string Uom { get; set; } = "Pc";

    [StringLength(40)]
    public string HsnCode { get; set; } = string.Empty;

    [Range(0, 999999)]
    public decimal PurchasePrice { get; set; }

    /// <summary>
    /// The lower bound is 0.01, unlike the other prices, so the default 0 fails and a selling price
    /// of zero is rejected.
    /// </summary>
    [Range(0.01, 999999)]
    public decimal SellingPrice { get; set; }

    [Range(0, 999999)]
    public decimal WholesalePrice { get; set; }

    [Range(0, 999999)]
    public decimal SpecialPrice { get; set; }

    /// <summary>
    /// Bounded to 0–100 inclusive, as is CessRate below.
    /// </summary>
    [Range(0, 100)]
    public decimal TaxRate { get; set; }

    [Range(0, 100)]
    public decimal CessRate { get; set; }

    [StringLength(30)]
    public string GstType { get; set; } = "CGST + SGST";

    [Range(0, 100)]
    public decimal SalesCommissionPercent { get; set; }

    public bool TrackStock { get; set; } = true;

    /// <summary>
    /// Free text up to 20 characters; no attribute limits it to a fixed set of modes.
    /// </summary>
    [StringLength(20)]
    public string TrackingMode { get; set; } = "None";

    /// <summary>
    /// Negative stock is rejected, and int.MaxValue leaves the upper end effectively open; the
    /// reorder fields below follow the same rule.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int StockQuantity { get; set; }

    [Range(0, int.MaxValue)]
    public int ReorderLevel { get; set; }

    [Range(0, int.MaxValue)]
    public int ReorderQuantity { get; set; }

    /// <summary>
    /// Capped at 3650 days, while WarrantyMonths below is capped at 240.
    /// </summary>
    [Range(0, 3650)]
    public int ExpiryAlertDays { get; set; }

    [Range(0, 240)]
    public int WarrantyMonths { get; set; }

    public bool IsQuickItem { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// ProductVariantUpsertDto has no validation attributes, so variant names, prices and stock
    /// have no limits at this level.
    /// </summary>
    public List<ProductVariantUpsertDto> Variants { get; set; } = new();
}

public class ProductVariantUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    /// <summary>
    /// Defaults to false, unlike the product-level TrackStock, which defaults to true.
    /// </summary>
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Read-side product: the upsert fields plus OutletId, CategoryName and CreatedAt, without
/// validation attributes.
/// </summary>
public class ProductDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public string FoodType { get; set; } = "Not specified";
    public string KitchenDepartment { get; set; } = string.Empty;
    public string Uom { get; set; } = "Pc";
    public string HsnCode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal WholesalePrice { get; set; }
    public decimal SpecialPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal CessRate { get; set; }
    public string GstType { get; set; } = "CGST + SGST";
    public decimal SalesCommissionPercent { get; set; }
    public bool TrackStock { get; set; } = true;
    public string TrackingMode { get; set; } = "None";
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public int ReorderQuantity { get; set; }
    public int ExpiryAlertDays { get; set; }
    public int WarrantyMonths { get; set; }
    public bool IsQuickItem { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public List<ProductVariantDto> Variants { get; set; } = new();
}

public class ProductVariantDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}
