/*
 * Names the bridge asking to claim print jobs.
 */
namespace POS.Shared.Dtos;

public class PrintJobClaimRequestDto
{
    public string BridgeName { get; set; } = string.Empty;
}
