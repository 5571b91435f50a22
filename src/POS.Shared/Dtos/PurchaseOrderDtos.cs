/*
 * Carries purchase orders for display and the request for raising one from reorder suggestions. A
 * create request names an outlet, a supplier and lines of product, optional variant and suggested
 * quantity. The read-side order returns per-line unit cost and line totals with an estimated order
 * total.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class PurchaseOrderDto
{
    public int Id { get; set; }

    public string PurchaseOrderNumber { get; set; } = string.Empty;

    public DateTime OrderDate { get; set; }

    public int OutletId { get; set; }

    public string OutletName { get; set; } = string.Empty;

    public int SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    public int ItemCount { get; set; }

    public int SuggestedQuantity { get; set; }

    public decimal EstimatedTotal { get; set; }

    public List<PurchaseOrderLineDto> Lines { get; set; } = [];
}

public class PurchaseOrderLineDto
{
    public string DisplayName { get; set; } = string.Empty;

    public string CategoryName { get; set; } = string.Empty;

    public string Barcode { get; set; } = string.Empty;

    public int SuggestedQuantity { get; set; }

    public decimal UnitCost { get; set; }

    public decimal LineTotal { get; set; }
}

public class PurchaseOrderCreateFromReorderDto
{
    /// <summary>
    /// Range starts at 1, so an unset id of zero fails validation wherever DataAnnotations are
    /// checked.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int OutletId { get; set; }

    [Range(1, int.MaxValue)]
    public int SupplierId { get; set; }

    [StringLength(500)]
    public string Notes { get; set; } = string.Empty;

    public List<PurchaseOrderReorderLineDto> Lines { get; set; } = [];
}

public class PurchaseOrderReorderLineDto
{
    [Range(1, int.MaxValue)]
    public int ProductId { get; set; }

    /// <summary>
    /// Optional and carries no range, unlike ProductId, so null or zero is not rejected by
    /// validation.
    /// </summary>
    public int? ProductVariantId { get; set; }

    /// <summary>
    /// Quantities outside 1 to 999999, including zero, fail validation.
    /// </summary>
    [Range(1, 999999)]
    public int SuggestedQuantity { get; set; }
}
