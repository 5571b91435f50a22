/*
 * Holds a shared default tax percentage constant, set to five.
 */
namespace POS.Shared.Constants;

public static class AppDefaults
{
    public const decimal DefaultTaxPercentage = 5m;
}
