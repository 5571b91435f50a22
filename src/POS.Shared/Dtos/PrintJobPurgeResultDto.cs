/*
 * Result of a print job purge, reporting only how many rows were deleted.
 */
namespace POS.Shared.Dtos;

public class PrintJobPurgeResultDto
{
    public int Deleted { get; set; }
}
