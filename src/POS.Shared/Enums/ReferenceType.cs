/*
 * Stock reference sources start at 1; default 0 matches no member.
 */
namespace POS.Shared.Enums;

public enum ReferenceType
{
    ManualAdjustment = 1,
    Invoice = 2,
    Purchase = 3,
    Return = 4
}
