/*
 * Carries a request to approve a guarded action at an outlet using a PIN, together with the bill
 * token, table code and reason, and returns the approval outcome with the approver's name.
 */
namespace POS.Shared.Dtos;

public class ApprovalValidationRequestDto
{
    public int OutletId { get; set; }
    public string ActionCode { get; set; } = string.Empty;
    public string Pin { get; set; } = string.Empty;
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

public class ApprovalValidationResultDto
{
    public bool IsApproved { get; set; }
    public string Message { get; set; } = string.Empty;
    public string ApprovedByName { get; set; } = string.Empty;
}
