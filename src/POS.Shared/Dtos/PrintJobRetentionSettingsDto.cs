/*
 * Print job cleanup settings, optionally tied to an outlet. Defaults keep printed jobs 24 hours
 * and failed jobs 7 days, with a cap of 5000 rows. Note that the two retention periods use
 * different units.
 */
namespace POS.Shared.Dtos;

public class PrintJobRetentionSettingsDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public int PrintedRetentionHours { get; set; } = 24;
    public int FailedRetentionDays { get; set; } = 7;
    public int MaxRows { get; set; } = 5000;
    public bool AutoCleanupEnabled { get; set; } = true;
    public DateTime UpdatedAt { get; set; }
}
