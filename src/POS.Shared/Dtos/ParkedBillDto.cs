/*
 * Shapes for a parked bill. ParkedBillDto is the full record with its hold, recall and removal
 * trail and derived totals. UpsertParkedBillDto and UpsertParkedBillItemDto carry a smaller set of
 * caller-supplied fields. Item count, grand total and expiry are computed from Items, Discount,
 * Tax and ExpiresAt on every read rather than stored.
 */
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

public class ParkedBillDto
{
    public Guid Id { get; set; }
    public int OutletId { get; set; }
    public string Token { get; set; } = string.Empty;
    /// <summary>
    /// Free text: nothing in this class restricts it to "Open" or to any other value.
    /// </summary>
    public string Status { get; set; } = "Open";
    public int? CustomerId { get; set; }
    public string CustomerName { get; set; } = "Walk-in Customer";
    public string ServiceMode { get; set; } = "Dine In";
    public string TableCode { get; set; } = string.Empty;
    public string AssignedTo { get; set; } = "Counter Desk";
    public string AssignedRole { get; set; } = "Counter Desk";
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string HoldReason { get; set; } = string.Empty;
    public int? HeldByUserId { get; set; }
    public int? HeldByStaffUserId { get; set; }
    public string HeldByName { get; set; } = string.Empty;
    public DateTime? ExpiresAt { get; set; }
    public int? RecalledByUserId { get; set; }
    public int? RecalledByStaffUserId { get; set; }
    public string? RecalledByName { get; set; }
    public DateTime? RecalledAt { get; set; }
    public int? RemovedByUserId { get; set; }
    public int? RemovedByStaffUserId { get; set; }
    public string? RemovedByName { get; set; }
    public DateTime? RemovedAt { get; set; }
    public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
    public bool IsSalesReturn { get; set; }
    public DateTime StartedAt { get; set; }
    public DateTime ParkedAt { get; set; }
    public List<ParkedBillItemDto> Items { get; set; } = new();

    /// <summary>
    /// Sums quantities, not lines, so items of 2 and 3 give 5 and an empty Items list gives 0. It
    /// has no setter, so a received value for it cannot be stored.
    /// </summary>
    public int ItemCount => Items.Sum(item => item.Quantity);
    /// <summary>
    /// Takes the subtotal of Quantity × UnitPrice, subtracts Discount, adds Tax and floors the
    /// result at zero. For 2×50 + 1×30 = 130, a Discount of 20 and a Tax of 9, it gives 119. A
    /// Discount of 200 would give -61, so it returns 0 instead. AmountPaid plays no part.
    /// </summary>
    public decimal GrandTotal => Math.Max(0m, Items.Sum(item => item.Quantity * item.UnitPrice) - Discount + Tax);
    /// <summary>
    /// False while ExpiresAt is null. Otherwise ExpiresAt is compared with DateTime.UtcNow, so it
    /// must hold a UTC time or the cut-off shifts by the local offset. It is re-evaluated on each
    /// read, so the same object can become expired later.
    /// </summary>
    public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value <= DateTime.UtcNow;
}

public class ParkedBillItemDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

/// <summary>
/// Holds ParkedBillDto's caller-settable fields but leaves out Id, Status, ParkedAt, ExpiresAt and
/// the held, recalled and removed audit fields, so none of those can be supplied through it.
/// </summary>
public class UpsertParkedBillDto
{
    public int OutletId { get; set; }
    public string Token { get; set; } = string.Empty;
    public int? CustomerId { get; set; }
    public string CustomerName { get; set; } = "Walk-in Customer";
    public string ServiceMode { get; set; } = "Dine In";
    public string TableCode { get; set; } = string.Empty;
    public string AssignedTo { get; set; } = "Counter Desk";
    public string AssignedRole { get; set; } = "Counter Desk";
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string HoldReason { get; set; } = string.Empty;
    public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
    public bool IsSalesReturn { get; set; }
    public DateTime StartedAt { get; set; }
    public List<UpsertParkedBillItemDto> Items { get; set; } = new();
}

/// <summary>
/// Carries IDs, quantity, price and a Note but no product or variant name, unlike
/// ParkedBillItemDto, which in turn has no Note.
/// </summary>
public class UpsertParkedBillItemDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public string Note { get; set; } = string.Empty;
}
