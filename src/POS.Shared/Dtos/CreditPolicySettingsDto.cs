/*
 * Holds credit-sale rules; by default a customer mobile and approval are required, but a reason is
 * not.
 */
namespace POS.Shared.Dtos;

public class CreditPolicySettingsDto
{
    public bool RequireCustomerMobile { get; set; } = true;
    public bool RequireReason { get; set; }
    public bool RequireApproval { get; set; } = true;
    public decimal MaxCreditAmount { get; set; }
}
