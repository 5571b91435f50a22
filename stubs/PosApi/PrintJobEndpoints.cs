// Stands in for the POS API (the real server is not in this project): print dispatch and the print bridge's
// status, claim, printed and failed calls (the failed call's error text is not kept: PrintJobDto has no field for it).
using POS.Shared.Dtos;

namespace PosApi;

public static class PrintJobEndpoints
{
    public static void MapPrintJobEndpoints(this WebApplication app)
    {
        var jobs = app.MapGroup("api/print-jobs");
        jobs.MapPost("", (PrintJobRequestDto request, HttpContext http, PosStore store) => store.QueuePrintJob(http.CurrentUser(), request));
        jobs.MapPost("bridge-status", (PrintBridgeStatusDto status, HttpContext http, PosStore store) => store.ReportBridgeStatus(http.CurrentUser(), status));
        jobs.MapPost("claim", (string? outletId, int? take, PrintJobClaimRequestDto request, HttpContext http, PosStore store)
            => store.ClaimPrintJobs(http.CurrentUser(), int.TryParse(outletId, out var id) ? id : null, take ?? 10, request.BridgeName));
        jobs.MapPost("{id:int}/printed", (int id, HttpContext http, PosStore store) => store.SetPrintJobStatus(http.CurrentUser(), id, "Printed"));
        jobs.MapPost("{id:int}/failed", (int id, HttpContext http, PosStore store) => store.SetPrintJobStatus(http.CurrentUser(), id, "Failed"));
    }
}
