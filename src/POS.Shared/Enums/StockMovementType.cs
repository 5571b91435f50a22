/*
 * Stock movement directions start at 1; default 0 is unnamed.
 */
namespace POS.Shared.Enums;

public enum StockMovementType
{
    StockIn = 1,
    StockOut = 2,
    Adjustment = 3
}
