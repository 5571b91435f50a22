/*
 * Carries dine-in table and table order data: live table tiles, admin table records and their
 * upsert form, full table orders and their upsert request, order items, and a queue entry for
 * digital orders. Upsert requests carry product and variant ids with quantity and price per item,
 * while read-side items add product and variant names. Orders and queue entries track their
 * source, external status and accept or reject times.
 */
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

/// <summary>
/// ActiveOrderId and Token are nullable here, while TableOrderDto.Token is a non-null string.
/// </summary>
public class DiningTableDto
{
    public int Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Section { get; set; } = string.Empty;

    public int? ActiveOrderId { get; set; }

    public int OutletId { get; set; }

    public DiningTableStatus Status { get; set; }

    public int GuestCount { get; set; }

    public int ElapsedMinutes { get; set; }

    public decimal Total { get; set; }

    public string? Token { get; set; }

    public bool HasQrOrder { get; set; }

    /// <summary>
    /// Defaults to "POS", matching TableOrderDto, whereas DigitalOrderQueueItemDto defaults its
    /// source to "QR".
    /// </summary>
    public string OrderSource { get; set; } = "POS";

    public string ExternalOrderStatus { get; set; } = string.Empty;

    public DateTime? AcceptedAt { get; set; }

    public DateTime? RejectedAt { get; set; }

    public List<TableOrderItemDto> Items { get; set; } = [];
}

/// <summary>
/// Admin table records and DiningTableUpsertDto share the same fields; new ones default to active.
/// </summary>
public class AdminDiningTableDto
{
    public int Id { get; set; }

    public int OutletId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Section { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;
}

public class DiningTableUpsertDto
{
    public int Id { get; set; }

    public int OutletId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Section { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;
}

public class TableOrderDto
{
    public int Id { get; set; }

    public int DiningTableId { get; set; }

    public int OutletId { get; set; }

    public string OutletName { get; set; } = string.Empty;

    public string TableCode { get; set; } = string.Empty;

    public string TableSection { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public int? CustomerId { get; set; }

    /// <summary>
    /// String defaults "Dine In" and "Counter Desk" apply when a caller omits these fields;
    /// UpsertTableOrderDto uses the same defaults.
    /// </summary>
    public string ServiceMode { get; set; } = "Dine In";

    public string AssignedTo { get; set; } = "Counter Desk";

    public string AssignedRole { get; set; } = "Counter Desk";

    public int? AssignedStaffUserId { get; set; }

    public string? AssignedStaffName { get; set; }

    public decimal Discount { get; set; }

    public decimal Tax { get; set; }

    public decimal AmountPaid { get; set; }

    public bool IsSalesReturn { get; set; }

    public string OrderSource { get; set; } = "POS";

    public string ExternalOrderStatus { get; set; } = string.Empty;

    public DateTime? AcceptedAt { get; set; }

    public DateTime? RejectedAt { get; set; }

    public DateTime StartedAt { get; set; }

    public List<TableOrderItemDto> Items { get; set; } = [];
}

public class UpsertTableOrderDto
{
    public int? CustomerId { get; set; }

    public string ServiceMode { get; set; } = "Dine In";

    public string AssignedTo { get; set; } = "Counter Desk";

    public string AssignedRole { get; set; } = "Counter Desk";

    public int? AssignedStaffUserId { get; set; }

    public string? AssignedStaffName { get; set; }

    public decimal Discount { get; set; }

    public decimal Tax { get; set; }

    public decimal AmountPaid { get; set; }

    public bool IsSalesReturn { get; set; }

    public List<UpsertTableOrderItemDto> Items { get; set; } = [];
}

public class UpsertTableOrderItemDto
{
    /// <summary>
    /// Optional source order id and token plus a Source label on each item, none of which
    /// TableOrderItemDto carries back.
    /// </summary>
    public int? SourceOrderId { get; set; }

    public string SourceToken { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    public int Quantity { get; set; }

    public decimal UnitPrice { get; set; }

    /// <summary>
    /// Defaults to "Regular" when no note is sent.
    /// </summary>
    public string Note { get; set; } = "Regular";
}

/// <summary>
/// Read-side item; unlike the upsert item it carries display names and has no note field.
/// </summary>
public class TableOrderItemDto
{
    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public string? VariantName { get; set; }

    public int Quantity { get; set; }

    public decimal UnitPrice { get; set; }
}

public class DigitalOrderQueueItemDto
{
    public int Id { get; set; }

    public int OutletId { get; set; }

    public string TableCode { get; set; } = string.Empty;

    public string TableSection { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public string OrderSource { get; set; } = "QR";

    /// <summary>
    /// A new queue entry starts as "New" from a "QR" source unless set otherwise.
    /// </summary>
    public string ExternalOrderStatus { get; set; } = "New";

    public DateTime? AcceptedAt { get; set; }

    public DateTime? RejectedAt { get; set; }

    public int ItemCount { get; set; }

    public decimal Total { get; set; }

    public string AssignedTo { get; set; } = string.Empty;

    public DateTime StartedAt { get; set; }

    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// ClosedAt stays null until set; StartedAt and UpdatedAt are plain DateTime values with no
    /// default.
    /// </summary>
    public DateTime? ClosedAt { get; set; }

    public List<TableOrderItemDto> Items { get; set; } = [];
}
