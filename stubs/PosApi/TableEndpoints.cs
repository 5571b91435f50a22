// Stands in for the POS API (the real server is not in this project): table orders (tables, open, save, close,
// KOT token), parked bills and the anonymous captain sync.
using POS.Shared.Dtos;

namespace PosApi;

public static class TableEndpoints
{
    public static void MapTableEndpoints(this WebApplication app)
    {
        app.MapPost("api/captain-sync", (CaptainSyncRequestDto request, PosStore store) => store.CaptainSync(request));

        var tables = app.MapGroup("api/table-orders");
        tables.MapGet("", (HttpContext http, PosStore store) => store.TablesOf(http.CurrentUser()));
        tables.MapPost("kot-token/{outletId:int}", (int outletId, HttpContext http, PosStore store)
            => new SeriesTokenDto { Token = store.NextSeriesToken(store.Outlet(http.CurrentUser(), outletId), kot: true) });
        tables.MapPost("{tableCode}/open", (string tableCode, int? outletId, HttpContext http, PosStore store)
            => store.OpenTableOrder(http.CurrentUser(), tableCode, outletId));
        tables.MapPut("{tableCode}", (string tableCode, int? outletId, UpsertTableOrderDto request, HttpContext http, PosStore store)
            => store.SaveTableOrder(http.CurrentUser(), tableCode, outletId, request));
        tables.MapPost("{tableCode}/close", (string tableCode, int? outletId, HttpContext http, PosStore store) =>
        {
            store.CloseTableOrder(http.CurrentUser(), tableCode, outletId);
            return Results.NoContent();
        });

        var parked = app.MapGroup("api/parked-bills");
        parked.MapGet("", (int outletId, HttpContext http, PosStore store) => store.ParkedBillsOf(http.CurrentUser(), outletId));
        parked.MapPost("", (UpsertParkedBillDto request, HttpContext http, PosStore store) => store.SaveParkedBill(http.CurrentUser(), null, request));
        parked.MapPut("{id:guid}", (Guid id, UpsertParkedBillDto request, HttpContext http, PosStore store) => store.SaveParkedBill(http.CurrentUser(), id, request));
        parked.MapDelete("{id:guid}", (Guid id, HttpContext http, PosStore store) =>
        {
            store.DeleteParkedBill(http.CurrentUser(), id);
            return Results.NoContent();
        });
    }
}
