namespace POS.Shared.Dtos;

public class ApprovalOtpValidateDto
{
    public Guid RequestId { get; set; }

    public string ActionCode { get; set; } = string.Empty;

    public int OutletId { get; set; }

    public string OtpCode { get; set; } = string.Empty;

    public string BillToken { get; set; } = string.Empty;

    public string TableCode { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}
