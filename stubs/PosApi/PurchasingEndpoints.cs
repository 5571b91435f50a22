// Stands in for the POS API (the real server is not in this project): suppliers, GRN drafts and completion, purchase
// returns, purchase orders from reorder suggestions, inventory valuation, ageing and reorder report, and the retail trace.
using POS.Shared.Dtos;

namespace PosApi;

public static class PurchasingEndpoints
{
    public static void MapPurchasingEndpoints(this WebApplication app)
    {
        var grn = app.MapGroup("api/grn");
        grn.MapGet("suppliers", (HttpContext http, PosStore store) => store.SuppliersOf(http.CurrentUser()));
        grn.MapPost("suppliers", (SupplierUpsertDto request, HttpContext http, PosStore store) => store.SaveSupplier(http.CurrentUser(), request));
        grn.MapDelete("suppliers/{id:int}", (int id, HttpContext http, PosStore store) => AdminEndpoints.Done(() => store.DeleteSupplier(http.CurrentUser(), id)));
        grn.MapPost("draft", (GrnUpsertDto request, HttpContext http, PosStore store) => store.SaveGrn(http.CurrentUser(), request, complete: false));
        grn.MapPost("complete", (GrnUpsertDto request, HttpContext http, PosStore store) => store.SaveGrn(http.CurrentUser(), request, complete: true));
        grn.MapPost("purchase-return", (PurchaseReturnCreateDto request, HttpContext http, PosStore store) => store.CreatePurchaseReturn(http.CurrentUser(), request));
        grn.MapGet("purchase-returns", (string? search, int? take, int? outletId, int? supplierId, DateTime? fromDate, DateTime? toDate, HttpContext http, PosStore store)
            => store.PurchaseReturnsOf(http.CurrentUser(), search, take ?? 100, outletId, supplierId, fromDate, toDate));
        grn.MapGet("purchase-returns/{id:int}", (int id, HttpContext http, PosStore store) => store.PurchaseReturn(http.CurrentUser(), id));

        var orders = app.MapGroup("api/purchase-orders");
        orders.MapGet("", (HttpContext http, PosStore store) => store.PurchaseOrdersOf(http.CurrentUser()));
        orders.MapGet("{id:int}", (int id, HttpContext http, PosStore store) => store.PurchaseOrder(http.CurrentUser(), id));
        orders.MapPost("from-reorder", (PurchaseOrderCreateFromReorderDto request, HttpContext http, PosStore store) => store.CreatePurchaseOrder(http.CurrentUser(), request));
        orders.MapPost("{id:int}/cancel", (int id, HttpContext http, PosStore store) => AdminEndpoints.Done(() => store.CancelPurchaseOrder(http.CurrentUser(), id)));

        app.MapGet("api/inventory/valuation", (HttpContext http, PosStore store) => store.Valuation(http.CurrentUser()));
        app.MapGet("api/inventory/ageing", (HttpContext http, PosStore store) => store.Ageing(http.CurrentUser()));
        app.MapGet("api/inventory/reorder", (HttpContext http, PosStore store) => store.ReorderReport(http.CurrentUser()));
        app.MapGet("api/retail-inventory/trace", (string? search, string? mode, HttpContext http, PosStore store)
            => store.RetailTrace(http.CurrentUser(), search, mode));
    }
}
