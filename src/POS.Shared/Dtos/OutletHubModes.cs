/*
 * Names the three outlet hub modes as plain string constants.
 */
namespace POS.Shared.Dtos;

public static class OutletHubModes
{
    public const string Cloud = "Cloud";
    public const string LanPreferred = "LanPreferred";
    public const string LanOnly = "LanOnly";
}
