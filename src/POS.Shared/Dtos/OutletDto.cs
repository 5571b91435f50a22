/*
 * Describes an outlet in two shapes: OutletDto for reading and OutletUpsertDto for the editable
 * settings sent back. Both start from the same defaults (country, 30 grace minutes, three shift
 * permissions switched on), so freshly built instances of either agree on those fields. The read
 * shape also carries CaptainSyncCode and counters and CSV previews of tables, menus and service
 * modes, which the upsert shape lacks.
 */
namespace POS.Shared.Dtos;

public class OutletDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string CaptainSyncCode { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to "India" rather than an empty string, so an object built without setting Country
    /// still carries that value.
    /// </summary>
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public int? ClientTenantId { get; set; }
    /// <summary>
    /// Shift start and end are plain strings rather than time types, so this class applies no check
    /// on their format.
    /// </summary>
    public string ShiftStartTime { get; set; } = string.Empty;
    public string ShiftEndTime { get; set; } = string.Empty;
    /// <summary>
    /// A grace of 30 minutes and all three shift permission flags start set; IsActive has no
    /// initializer and so starts false.
    /// </summary>
    public int ShiftGraceMinutes { get; set; } = 30;
    public bool AllowOvernightShift { get; set; } = true;
    public bool AllowManualShiftOpen { get; set; } = true;
    public bool AllowManagerCloseOtherUsersShift { get; set; } = true;
    public decimal DefaultCashFloat { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Service modes are held as one comma-separated string; splitting it into individual modes is
    /// left to whatever reads it.
    /// </summary>
    public string ServiceModesCsv { get; set; } = string.Empty;
    /// <summary>
    /// Everything from here down (counts and CSV previews of menus, live modes and conflicts)
    /// exists only on the read shape.
    /// </summary>
    public int TableCount { get; set; }
    public int MenuCount { get; set; }
    public int ActiveMenuCount { get; set; }
    public string LiveServiceModesCsv { get; set; } = string.Empty;
    public string MenuPreviewCsv { get; set; } = string.Empty;
    public int LiveMenuCount { get; set; }
    public string LiveMenuPreviewCsv { get; set; } = string.Empty;
    public int LiveConflictCount { get; set; }
    public string LiveConflictModesCsv { get; set; } = string.Empty;
}

/// <summary>
/// Mirrors OutletDto's editable fields with the same defaults; CaptainSyncCode, counts and previews
/// are absent, so none of them can be set through this shape.
/// </summary>
public class OutletUpsertDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public int? ClientTenantId { get; set; }
    public string ShiftStartTime { get; set; } = string.Empty;
    public string ShiftEndTime { get; set; } = string.Empty;
    public int ShiftGraceMinutes { get; set; } = 30;
    public bool AllowOvernightShift { get; set; } = true;
    public bool AllowManualShiftOpen { get; set; } = true;
    public bool AllowManagerCloseOtherUsersShift { get; set; } = true;
    public decimal DefaultCashFloat { get; set; }
    public bool IsActive { get; set; }
    public string ServiceModesCsv { get; set; } = string.Empty;
}
