using System.ComponentModel.DataAnnotations;
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

public class ProductBulkImportRequestDto
{
    public int? ClientTenantId { get; set; }

    public int? OutletId { get; set; }

    public List<ProductBulkImportRowDto> Rows { get; set; } = [];
}

public class ProductBulkImportVariantRowDto
{
    public string Name { get; set; } = string.Empty;

    public string UniversalBarcode { get; set; } = string.Empty;

    public decimal PurchasePrice { get; set; }

    public decimal SellingPrice { get; set; }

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
