/*
 * Dining table states, where Available is an alias for Blank (0).
 */
namespace POS.Shared.Enums;

public enum DiningTableStatus
{
    Blank = 0,
    Running = 1,
    RunningKot = 2,
    Printed = 3,
    Paid = 4,
    Available = Blank
}
