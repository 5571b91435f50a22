/*
 * Payment states start at 1; an unset value, 0, is unnamed.
 */
namespace POS.Shared.Enums;

public enum PaymentStatus
{
    Pending = 1,
    PartiallyPaid = 2,
    Paid = 3,
    Cancelled = 4
}
