// Stands in for the POS API (the real server is not in this project): print routes, the print-job queue
// and the print bridges' reported status.
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    private readonly Dictionary<int, (string BridgeName, DateTime ClaimedAt)> _printClaims = [];
    private readonly Dictionary<string, int> _printIdempotency = [];

    public List<PrintRouteDto> PrintRoutes { get; } = [];
    public List<PrintJobDto> PrintJobs { get; } = [];
    public List<PrintBridgeStatusDto> PrintBridges { get; } = [];

    public PrintRouteDto? ResolvePrintRoute(int outletId, string printType, string serviceMode = "", string counterName = "", IReadOnlyCollection<int>? categoryIds = null)
        => PrintRoutes
            .Where(r => r.IsActive && (r.OutletId == outletId || (r.OutletId is null && _owners.GetValueOrDefault(r) == Outlets.FirstOrDefault(o => o.Id == outletId)?.ClientTenantId))
                        && r.PrintType.Equals(printType, StringComparison.OrdinalIgnoreCase)
                        && (r.ServiceMode.Equals("All", StringComparison.OrdinalIgnoreCase) || r.ServiceMode.Equals(serviceMode, StringComparison.OrdinalIgnoreCase))
                        && (r.CounterName.Length == 0 || r.CounterName.Equals(counterName, StringComparison.OrdinalIgnoreCase))
                        && (r.CategoryIdsCsv.Length == 0 || categoryIds is null || categoryIds.Count == 0
                            || r.CategoryIdsCsv.Split(',').Any(id => int.TryParse(id, out var value) && categoryIds.Contains(value))))
            .OrderByDescending(r => r.OutletId.HasValue)
            .ThenByDescending(r => !r.ServiceMode.Equals("All", StringComparison.OrdinalIgnoreCase))
            .ThenByDescending(r => r.CounterName.Length > 0)
            .ThenByDescending(r => r.IsDefault)
            .ThenBy(r => r.Id)
            .FirstOrDefault();

    public PrintBridgeStatusDto? OnlineBridge(int outletId)
    {
        var now = DateTime.UtcNow;
        return PrintBridges
            .Where(b => b.OutletId == outletId && b.IsOnline
                        && now - b.LastSeenAt <= TimeSpan.FromSeconds(Math.Max(120, 3 * b.PollSeconds)))
            .OrderByDescending(b => b.LastSeenAt)
            .FirstOrDefault();
    }

    public PrintJobResultDto QueuePrintJob(StoreUser user, PrintJobRequestDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        var route = ResolvePrintRoute(outlet.Id, request.PrintType, request.ServiceMode, request.CounterName, request.CategoryIds);
        var bridge = OnlineBridge(outlet.Id);
        if (bridge is null)
        {
            return new PrintJobResultDto
            {
                RequiresBrowserPrint = true,
                IsBridgeOnline = false,
                Status = "BrowserPrint",
                Message = $"No print bridge is online for {outlet.Name}. Print from the browser.",
                BridgeStatusMessage = "Print bridge offline",
                Copies = route?.Copies ?? 1,
                QueuedAt = DateTime.UtcNow,
                Route = route!
            };
        }

        var key = $"{outlet.Id}:{request.IdempotencyKey}";
        var job = request.IdempotencyKey.Length > 0 && _printIdempotency.TryGetValue(key, out var existingId)
            ? PrintJobs.First(j => j.Id == existingId)
            : null;
        if (job is null)
        {
            job = new PrintJobDto
            {
                Id = NextId<PrintJobDto>(), OutletId = outlet.Id, PrintRouteId = route?.Id, PrintType = request.PrintType,
                Title = request.Title, HtmlContent = request.HtmlContent, TextContent = request.TextContent,
                ReferenceNumber = request.ReferenceNumber, TableCode = request.TableCode, Token = request.Token,
                TargetPrinterName = route is { PrinterName.Length: > 0 } ? route.PrinterName : bridge.DefaultPrinterName,
                Copies = Math.Max(1, route?.Copies ?? 1), Status = "Pending", QueuedAt = DateTime.UtcNow
            };
            PrintJobs.Add(job);
            if (request.IdempotencyKey.Length > 0) _printIdempotency[key] = job.Id;
        }

        return new PrintJobResultDto
        {
            PrintJobId = job.Id,
            IsAccepted = true,
            Status = job.Status,
            Message = $"Queued for {bridge.BridgeName}.",
            IsBridgeOnline = true,
            BridgeStatusMessage = $"{bridge.BridgeName} last seen {(int)(DateTime.UtcNow - bridge.LastSeenAt).TotalSeconds}s ago",
            DispatchTarget = job.TargetPrinterName,
            Copies = job.Copies,
            QueuedAt = job.QueuedAt,
            Route = route!
        };
    }

    public PrintBridgeStatusDto ReportBridgeStatus(StoreUser user, PrintBridgeStatusDto status)
    {
        var outlet = Outlet(user, status.OutletId);
        var now = DateTime.UtcNow;
        var existing = PrintBridges.FirstOrDefault(b => b.OutletId == outlet.Id && b.BridgeName.Equals(status.BridgeName, StringComparison.OrdinalIgnoreCase));
        if (existing is not null) PrintBridges.Remove(existing);
        status.Id = existing?.Id ?? NextId<PrintBridgeStatusDto>();
        status.OutletId = outlet.Id;
        status.OutletName = outlet.Name;
        status.LoggedInUserName = user.UserName;
        status.StartedAt = status.StartedAt == default ? existing?.StartedAt ?? now : status.StartedAt;
        status.LastSeenAt = now;
        status.LastSeenAgeSeconds = 0;
        status.IsOnline = status.StoppedAt is null && !status.Status.Equals("Stopped", StringComparison.OrdinalIgnoreCase);
        status.Message = status.IsOnline ? "Bridge is online." : "Bridge is offline.";
        PrintBridges.Add(status);
        return status;
    }

    public List<PrintJobDto> ClaimPrintJobs(StoreUser user, int? outletId, int take, string bridgeName)
    {
        var outlet = Outlet(user, outletId);
        var now = DateTime.UtcNow;
        var jobs = PrintJobs
            .Where(j => j.OutletId == outlet.Id
                        && (j.Status == "Pending"
                            || (j.Status == "Claimed" && now - _printClaims[j.Id].ClaimedAt > TimeSpan.FromMinutes(2))))
            .OrderBy(j => j.QueuedAt).ThenBy(j => j.Id)
            .Take(take > 0 ? take : 10)
            .ToList();
        foreach (var job in jobs)
        {
            job.Status = "Claimed";
            _printClaims[job.Id] = (bridgeName, now);
        }

        return jobs;
    }

    public PrintJobDto SetPrintJobStatus(StoreUser user, int id, string status)
    {
        var job = PrintJobs.FirstOrDefault(j => j.Id == id && OutletsOf(user).Any(o => o.Id == j.OutletId))
                  ?? throw new ApiProblemException($"Print job {id} was not found.", 404, "Not found");
        if (job.Status != "Printed") job.Status = status;
        return job;
    }
}
