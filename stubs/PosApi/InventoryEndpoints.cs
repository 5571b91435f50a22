// Stands in for the POS API (the real server is not in this project): inventory overview, stock ledger, audit log,
// adjustments (StockIn adds, StockOut removes, Adjustment sets the counted quantity), tax mapping, availability,
// and the GRN list and detail.
using POS.Shared.Dtos;

namespace PosApi;

public static class InventoryEndpoints
{
    public static void MapInventoryEndpoints(this WebApplication app)
    {
        var inventory = app.MapGroup("api/inventory");
        inventory.MapGet("", (HttpContext http, PosStore store) => store.InventoryOverview(http.CurrentUser()));
        inventory.MapGet("ledger", (int productId, int? productVariantId, int? outletId, DateTime? fromDate, DateTime? toDate, int? take, HttpContext http, PosStore store)
            => store.Ledger(http.CurrentUser(), productId, productVariantId, outletId, fromDate, toDate, take ?? 100));
        inventory.MapGet("audit", (int? take, HttpContext http, PosStore store) => store.AuditOf(http.CurrentUser(), take ?? 100));
        inventory.MapPost("adjust", (InventoryAdjustmentDto request, HttpContext http, PosStore store) =>
        {
            store.AdjustStock(http.CurrentUser(), request);
            return Results.NoContent();
        });
        inventory.MapPost("tax-map", (InventoryTaxMappingDto request, HttpContext http, PosStore store) =>
        {
            store.MapTax(http.CurrentUser(), request);
            return Results.NoContent();
        });
        inventory.MapPost("availability", (InventoryAvailabilityDto request, HttpContext http, PosStore store) =>
        {
            store.SetAvailability(http.CurrentUser(), request);
            return Results.NoContent();
        });

        var grn = app.MapGroup("api/grn");
        grn.MapGet("", (string? status, string? search, int? take, int? outletId, DateTime? fromDate, DateTime? toDate, HttpContext http, PosStore store)
            => store.GrnsOf(http.CurrentUser(), status, search, take ?? 100, outletId, fromDate, toDate));
        grn.MapGet("{id:int}", (int id, HttpContext http, PosStore store) => store.Grn(http.CurrentUser(), id));
    }
}
