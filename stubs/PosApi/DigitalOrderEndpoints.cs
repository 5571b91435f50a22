// Stands in for the POS API (the real server is not in this project): the anonymous digital menu and QR order submit,
// and the staff's external-order queue with accept, reject and food ready.
using POS.Shared.Dtos;

namespace PosApi;

public static class DigitalOrderEndpoints
{
    public static void MapDigitalOrderEndpoints(this WebApplication app)
    {
        app.MapGet("api/digital-menus/outlets/{outletId:int}", (int outletId, string? table, PosStore store) => store.DigitalMenu(outletId, table));
        app.MapPost("api/digital-menus/outlets/{outletId:int}/orders", (int outletId, DigitalMenuOrderRequestDto request, PosStore store) => store.SubmitDigitalOrder(outletId, request));

        var tables = app.MapGroup("api/table-orders");
        tables.MapGet("external", (string? status, int? take, HttpContext http, PosStore store) => store.ExternalOrdersOf(http.CurrentUser(), status, take ?? 200));
        tables.MapPost("{tableCode}/accept-external", (string tableCode, HttpContext http, PosStore store) => store.SetExternalStatus(store.ExternalOrderAt(http.CurrentUser(), tableCode), "Accepted"));
        tables.MapPost("{tableCode}/reject-external", (string tableCode, HttpContext http, PosStore store) => store.SetExternalStatus(store.ExternalOrderAt(http.CurrentUser(), tableCode), "Rejected"));
        tables.MapPost("external/{orderId:int}/accept", (int orderId, HttpContext http, PosStore store) => store.SetExternalStatus(store.ExternalOrder(http.CurrentUser(), orderId), "Accepted"));
        tables.MapPost("external/{orderId:int}/reject", (int orderId, HttpContext http, PosStore store) => store.SetExternalStatus(store.ExternalOrder(http.CurrentUser(), orderId), "Rejected"));
        tables.MapPost("external/{orderId:int}/food-ready", (int orderId, HttpContext http, PosStore store) => store.SetExternalStatus(store.ExternalOrder(http.CurrentUser(), orderId), "Food Ready"));
    }
}
