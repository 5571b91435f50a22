/*
 * Request and response shapes for an OTP approval of a bill action. ApprovalOtpCreateDto describes
 * the action, amount, customer and bill. ApprovalOtpRequestDto returns a RequestId with the
 * approver role, recipient summary and code. ApprovalOtpValidateDto sends that RequestId back with
 * the entered OtpCode and the action, outlet and bill context.
 */
namespace POS.Shared.Dtos;

public class ApprovalOtpValidateDto
{
    /// <summary>
    /// Guid is a value type, so this is Guid.Empty when a caller omits it.
    /// </summary>
    public Guid RequestId { get; set; }

    public string ActionCode { get; set; } = string.Empty;

    public int OutletId { get; set; }

    public string OtpCode { get; set; } = string.Empty;

    public string BillToken { get; set; } = string.Empty;

    public string TableCode { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}

public class ApprovalOtpCreateDto
{
    public string ActionCode { get; set; } = string.Empty;

    public int OutletId { get; set; }

    public decimal Amount { get; set; }

    public string CustomerName { get; set; } = string.Empty;

    public string BillToken { get; set; } = string.Empty;

    public string TableCode { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}

public class ApprovalOtpRequestDto
{
    public Guid RequestId { get; set; }

    public decimal Amount { get; set; }

    public string CustomerName { get; set; } = string.Empty;

    public string ApproverRoleName { get; set; } = string.Empty;

    public string RecipientSummary { get; set; } = string.Empty;

    public string OtpCode { get; set; } = string.Empty;
}
