/*
 * Status snapshot of one print bridge: the machine it runs on, the printers it sees and may
 * target, its polling interval, the job it is handling now and its liveness timestamps.
 */
namespace POS.Shared.Dtos;

public class PrintBridgeStatusDto
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable, so a bridge can be reported without an outlet.
    /// </summary>
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string BridgeName { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = string.Empty;
    public string Mode { get; set; } = string.Empty;
    public List<string> LocalPrinters { get; set; } = new();
    public List<string> AllowedTargets { get; set; } = new();
    public string DefaultPrinterName { get; set; } = string.Empty;
    public int PollSeconds { get; set; }
    public string Status { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string LastError { get; set; } = string.Empty;
    public string CurrentTarget { get; set; } = string.Empty;
    public int? CurrentJobId { get; set; }
    public string LoggedInUserName { get; set; } = string.Empty;
    /// <summary>
    /// IsOnline and LastSeenAgeSeconds are stored values, not computed from LastSeenAt, so they
    /// reflect the moment the object was filled.
    /// </summary>
    public bool IsOnline { get; set; }
    public DateTime StartedAt { get; set; }
    public DateTime LastSeenAt { get; set; }
    /// <summary>
    /// Null while the bridge has no recorded stop time.
    /// </summary>
    public DateTime? StoppedAt { get; set; }
    public int LastSeenAgeSeconds { get; set; }
    public string Message { get; set; } = string.Empty;
}
