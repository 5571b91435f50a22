/*
 * Supplier, GRN and purchase-return transfer shapes. GRNs have filter, list, detail and upsert
 * forms, each with lines where relevant. Purchase returns have filter, read and create forms and
 * are raised against an existing GRN by GrnId.
 */
namespace POS.Shared.Dtos;

public class SupplierDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
}

public class SupplierUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
}

public class GrnFilterDto
{
    public string? Status { get; set; }
    public string? Search { get; set; }
    /// <summary>
    /// No default is set, so an unset filter sends 0, unlike the 100 default in
    /// ApprovalAuditFilterDto.
    /// </summary>
    public int Take { get; set; }
    public int? OutletId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class GrnListDto
{
    /// <summary>
    /// The list shape carries only the Id.
    /// </summary>
    public int Id { get; set; }
}

public class GrnDetailDto
{
    public string GrnNumber { get; set; } = string.Empty;
    public DateTime GrnDate { get; set; }
    public string SupplierName { get; set; } = string.Empty;
    public string SupplierGstin { get; set; } = string.Empty;
    public string SupplierInvoiceNumber { get; set; } = string.Empty;
    public DateTime? SupplierInvoiceDate { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string GstType { get; set; } = string.Empty;
    /// <summary>
    /// The totals are plain carried values; nothing here derives them from Lines.
    /// </summary>
    public decimal SubTotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal GrandTotal { get; set; }
    public List<GrnLineDto> Lines { get; set; } = new();
}

public class GrnLineDto
{
    public string ProductName { get; set; } = string.Empty;
    public string HsnCode { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
}

public class GrnUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public int SupplierId { get; set; }
    public DateTime GrnDate { get; set; }
    public string SupplierInvoiceNumber { get; set; } = string.Empty;
    public DateTime? SupplierInvoiceDate { get; set; }
    public string GstType { get; set; } = string.Empty;
    public List<GrnLineUpsertDto> Lines { get; set; } = new();
}

public class GrnLineUpsertDto
{
    public int ProductId { get; set; }
    /// <summary>
    /// Nullable, so a line can name a product without a variant.
    /// </summary>
    public int? ProductVariantId { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    /// <summary>
    /// Whole units only, since the quantity is an int.
    /// </summary>
    public int Quantity { get; set; }
    public decimal UnitCost { get; set; }
    public decimal TaxRate { get; set; }
}

public class PurchaseReturnFilterDto
{
    public string? Search { get; set; }
    /// <summary>
    /// Also defaults to 0 when unset.
    /// </summary>
    public int Take { get; set; }
    public int? OutletId { get; set; }
    public int? SupplierId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class PurchaseReturnDto
{
    public int Id { get; set; }
    public string ReturnNumber { get; set; } = string.Empty;
    public DateTime ReturnDate { get; set; }
    public string GrnNumber { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    /// <summary>
    /// ItemCount and TotalAmount are separate fields, so they can be filled even when Lines is
    /// empty.
    /// </summary>
    public int ItemCount { get; set; }
    public decimal TotalAmount { get; set; }
    public List<PurchaseReturnLineDto> Lines { get; set; } = new();
}

public class PurchaseReturnLineDto
{
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public int QuantityReturned { get; set; }
    public decimal UnitCost { get; set; }
    public decimal LineTotal { get; set; }
}

public class PurchaseReturnCreateDto
{
    /// <summary>
    /// A return names its GRN by id. Its lines send product, optional variant and quantity but no
    /// cost; unit cost and line total appear only on PurchaseReturnLineDto.
    /// </summary>
    public int GrnId { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public List<PurchaseReturnCreateLineDto> Lines { get; set; } = new();
}

public class PurchaseReturnCreateLineDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int QuantityReturned { get; set; }
}
