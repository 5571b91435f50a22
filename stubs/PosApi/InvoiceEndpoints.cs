// Stands in for the POS API (the real server is not in this project): invoices (create, list, detail, by shift,
// collect payment) and the sales and profit-and-loss reports.
using POS.Shared.Dtos;

namespace PosApi;

public static class InvoiceEndpoints
{
    public static void MapInvoiceEndpoints(this WebApplication app)
    {
        var invoices = app.MapGroup("api/invoices");
        invoices.MapGet("", (HttpContext http, PosStore store) => store.InvoiceList(http.CurrentUser()));
        invoices.MapGet("shift/{shiftId:int}", (int shiftId, HttpContext http, PosStore store) => store.InvoiceList(http.CurrentUser(), shiftId));
        invoices.MapGet("{id:int}", (int id, HttpContext http, PosStore store) => store.InvoiceDetail(http.CurrentUser(), id));
        invoices.MapPost("", (CreateInvoiceDto request, HttpContext http, PosStore store) => store.CreateInvoice(http.CurrentUser(), request));
        invoices.MapPost("{id:int}/payments", (int id, CollectInvoicePaymentDto request, HttpContext http, PosStore store)
            => store.CollectPayment(http.CurrentUser(), id, request));
        invoices.MapGet("reports/sales", (string? period, DateTime? fromDate, DateTime? toDate, int? outletId, HttpContext http, PosStore store)
            => store.SalesReport(http.CurrentUser(), period, fromDate, toDate, outletId));
        invoices.MapGet("reports/profit-loss", (string? period, DateTime? fromDate, DateTime? toDate, int? outletId, HttpContext http, PosStore store)
            => store.ProfitLossReport(http.CurrentUser(), period, fromDate, toDate, outletId));
    }
}
