/*
 * Defines the request, row and result shapes for importing products in bulk, plus small lookup
 * shapes for units of measure and variant names. A request carries an optional tenant and outlet
 * with a list of flat rows. Each row can describe its variants as the free-text Variants field or
 * as structured VariantRows. A result reports totals and one row result per input row, matched
 * back by RowNumber.
 */
using System.ComponentModel.DataAnnotations;
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

public class ProductBulkImportRequestDto
{
    public int? ClientTenantId { get; set; }

    public int? OutletId { get; set; }

    public List<ProductBulkImportRowDto> Rows { get; set; } = [];
}

public class ProductBulkImportRowDto
{
    /// <summary>
    /// Row number echoed back in ProductBulkImportRowResultDto so each outcome can be matched to
    /// its input row.
    /// </summary>
    public int RowNumber { get; set; }

    public string Name { get; set; } = string.Empty;

    public string CategoryPath { get; set; } = string.Empty;

    public string BrandName { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    public string ProductCode { get; set; } = string.Empty;

    public string UniversalBarcode { get; set; } = string.Empty;

    public string FoodType { get; set; } = string.Empty;

    public string KitchenDepartment { get; set; } = string.Empty;

    public string Uom { get; set; } = string.Empty;

    public string HsnCode { get; set; } = string.Empty;

    public string GstType { get; set; } = string.Empty;

    /// <summary>
    /// Free-text variant list kept alongside VariantRows; both default to empty, so a row may carry
    /// either, both or neither.
    /// </summary>
    public string Variants { get; set; } = string.Empty;

    public List<ProductBulkImportVariantRowDto> VariantRows { get; set; } = [];

    public decimal PurchasePrice { get; set; }

    public decimal SellingPrice { get; set; }

    public decimal WholesalePrice { get; set; }

    public decimal SpecialPrice { get; set; }

    public decimal TaxRate { get; set; }

    public decimal CessRate { get; set; }

    public decimal SalesCommissionPercent { get; set; }

    public int StockQuantity { get; set; }

    public int ReorderLevel { get; set; }

    public int ReorderQuantity { get; set; }

    public int ExpiryAlertDays { get; set; }

    public bool TrackStock { get; set; }

    public bool IsQuickItem { get; set; }

    public bool IsActive { get; set; }
}

public class ProductBulkImportVariantRowDto
{
    public string Name { get; set; } = string.Empty;

    public string UniversalBarcode { get; set; } = string.Empty;

    public decimal PurchasePrice { get; set; }

    public decimal SellingPrice { get; set; }

    /// <summary>
    /// Defaults to true, unlike the row-level IsActive, which starts false when not set.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public bool TrackStock { get; set; }

    public int StockQuantity { get; set; }

    public int ReorderLevel { get; set; }

    public bool IsDefault { get; set; }
}

public class ProductBulkImportResultDto
{
    public int TotalRows { get; set; }

    public int CreatedCount { get; set; }

    public int FailedCount { get; set; }

    public List<ProductBulkImportRowResultDto> Rows { get; set; } = [];
}

public class ProductBulkImportRowResultDto
{
    public int RowNumber { get; set; }

    public bool Success { get; set; }

    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Nullable, so a row result can be returned without a product.
    /// </summary>
    public ProductDto? Product { get; set; }
}

public class ProductUomDto
{
    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool IsActive { get; set; }
}

public class ProductVariantNameDto
{
    public string Name { get; set; } = string.Empty;
}
