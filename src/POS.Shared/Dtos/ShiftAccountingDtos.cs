/*
 * Carries shift state for an outlet: the summary for a current or past shift, requests to open,
 * close and list shifts, and per-payment-mode reconciliation lines. A close request sends counted
 * cash with reconciliation lines. The summary returns expected cash, variance, sales by payment
 * mode and policy flags alongside the same line type.
 */
namespace POS.Shared.Dtos;

public class ShiftSummaryDto
{
    public int? Id { get; set; }

    public int OutletId { get; set; }

    public string OutletName { get; set; } = string.Empty;

    public int? OpenedByUserId { get; set; }

    public int? OpenedByStaffUserId { get; set; }

    public string OpenedByName { get; set; } = string.Empty;

    public int? ClosedByUserId { get; set; }

    public int? ClosedByStaffUserId { get; set; }

    public string ClosedByName { get; set; } = string.Empty;

    public string ShiftNumber { get; set; } = string.Empty;

    public DateTime? OpenedAt { get; set; }

    public DateTime? ClosedAt { get; set; }

    public decimal OpeningCash { get; set; }

    public decimal SuggestedOpeningCash { get; set; }

    public decimal CountedCash { get; set; }

    public decimal ExpectedCash { get; set; }

    public decimal CashVariance { get; set; }

    public decimal TotalSales { get; set; }

    public decimal CashSales { get; set; }

    public decimal CardSales { get; set; }

    public decimal UpiSales { get; set; }

    public decimal CreditSales { get; set; }

    public int InvoiceCount { get; set; }

    public int OpenParkedBills { get; set; }

    public string Notes { get; set; } = string.Empty;

    /// <summary>
    /// Default "Not Open" keeps HasOpenShift false for a summary built without a shift.
    /// </summary>
    public string Status { get; set; } = "Not Open";

    public bool IsCloseOverdue { get; set; }

    public bool IsStaleOpenShift { get; set; }

    public bool HasShiftOpenedToday { get; set; }

    public string ShiftWindowLabel { get; set; } = "Any time";

    public string ShiftPolicyMessage { get; set; } = string.Empty;

    /// <summary>
    /// Starts true, so opening is allowed unless whoever fills the summary clears it.
    /// </summary>
    public bool CanOpenCurrentUser { get; set; } = true;

    /// <summary>
    /// True only when an Id is present and Status is exactly "Open"; the comparison is
    /// case-sensitive, so "open" yields false. Example: Id 7 with Status "Closed" gives false.
    /// </summary>
    public bool HasOpenShift => Id.HasValue && Status == "Open";

    public bool IsOwnedByCurrentUser { get; set; }

    public bool CanCloseCurrentUser { get; set; }

    public bool ManagerOverrideAllowed { get; set; }

    public string ShiftReminderTitle { get; set; } = string.Empty;

    public string ShiftReminderMessage { get; set; } = string.Empty;

    public List<ShiftReconciliationLineDto> ReconciliationLines { get; set; } = [];
}

public class ShiftHistoryRequestDto
{
    public int OutletId { get; set; }

    /// <summary>
    /// Defaults to 50 when the caller sends no value.
    /// </summary>
    public int Take { get; set; } = 50;
}

public class OpenShiftDto
{
    public int OutletId { get; set; }

    public int? OpenForStaffUserId { get; set; }

    public decimal OpeningCash { get; set; }

    public string Notes { get; set; } = string.Empty;
}

public class CloseShiftDto
{
    public int ShiftId { get; set; }

    public decimal CountedCash { get; set; }

    public string Notes { get; set; } = string.Empty;

    public List<ShiftReconciliationLineDto> ReconciliationLines { get; set; } = [];
}

public class ShiftReconciliationLineDto
{
    public string PaymentMode { get; set; } = string.Empty;

    public string PaymentLabel { get; set; } = string.Empty;

    public decimal SystemAmount { get; set; }

    public decimal ManualAmount { get; set; }

    /// <summary>
    /// Stored rather than computed here, so this type does not keep it in step with SystemAmount
    /// and ManualAmount.
    /// </summary>
    public decimal Difference { get; set; }

    public string Note { get; set; } = string.Empty;

    public int DisplayOrder { get; set; }
}
