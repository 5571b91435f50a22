/*
 * Print job shapes. PrintJobRequestDto is what a caller submits. PrintJobResultDto reports
 * acceptance, bridge state and the chosen route, and PrintJobDto is the queued job with its target
 * printer and copy count.
 */
namespace POS.Shared.Dtos;

public class PrintJobRequestDto
{
    public int? OutletId { get; set; }
    public string PrintType { get; set; } = "Receipt";
    public string Title { get; set; } = string.Empty;
    public string HtmlContent { get; set; } = string.Empty;
    public string TextContent { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public List<int> CategoryIds { get; set; } = new();
    public string CounterName { get; set; } = string.Empty;
    public string IdempotencyKey { get; set; } = string.Empty;
}

public class PrintJobResultDto
{
    public int PrintJobId { get; set; }
    public bool IsAccepted { get; set; }
    public bool RequiresBrowserPrint { get; set; }
    public string Status { get; set; } = "Pending";
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so a result built without checking the bridge reports it as online.
    /// </summary>
    public bool IsBridgeOnline { get; set; } = true;
    public string BridgeStatusMessage { get; set; } = string.Empty;
    public string DispatchTarget { get; set; } = string.Empty;
    public int Copies { get; set; } = 1;
    public DateTime QueuedAt { get; set; }
    /// <summary>
    /// null! only silences the nullable warning: a new instance holds null here until a route is
    /// assigned.
    /// </summary>
    public PrintRouteDto Route { get; set; } = null!;
}

public class PrintJobDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public int? PrintRouteId { get; set; }
    public string PrintType { get; set; } = "Receipt";
    public string Title { get; set; } = string.Empty;
    public string HtmlContent { get; set; } = string.Empty;
    public string TextContent { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string TargetPrinterName { get; set; } = string.Empty;
    public int Copies { get; set; } = 1;
    public string Status { get; set; } = "Pending";
    public DateTime QueuedAt { get; set; }
}
