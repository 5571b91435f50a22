// Stands in for the POS API (the real server is not in this project): shifts (current, history, detail, open, close)
// and operating expenses (list with filter and paging, save, delete).
using POS.Shared.Dtos;

namespace PosApi;

public static class ShiftEndpoints
{
    public static void MapShiftEndpoints(this WebApplication app)
    {
        var shifts = app.MapGroup("api/shifts");
        shifts.MapGet("current", (int outletId, HttpContext http, PosStore store) => store.CurrentShift(http.CurrentUser(), outletId));
        shifts.MapGet("history", (int outletId, int? take, HttpContext http, PosStore store) => store.ShiftHistory(http.CurrentUser(), outletId, take ?? 50));
        shifts.MapGet("{id:int}", (int id, HttpContext http, PosStore store) => store.Shift(http.CurrentUser(), id));
        shifts.MapPost("open", (OpenShiftDto request, HttpContext http, PosStore store) => store.OpenShift(http.CurrentUser(), request));
        shifts.MapPost("close", (CloseShiftDto request, HttpContext http, PosStore store) => store.CloseShift(http.CurrentUser(), request));

        var expenses = app.MapGroup("api/operating-expenses");
        expenses.MapGet("", (string? category, string? search, int? take, int? pageNumber, int? pageSize, int? outletId, DateTime? fromDate, DateTime? toDate, HttpContext http, PosStore store)
            => store.ExpensesOf(http.CurrentUser(), category, search, take ?? 0, pageNumber ?? 1, pageSize ?? 0, outletId, fromDate, toDate));
        expenses.MapPost("", (OperatingExpenseUpsertDto request, HttpContext http, PosStore store) => store.SaveExpense(http.CurrentUser(), request));
        expenses.MapDelete("{id:int}", (int id, HttpContext http, PosStore store) => AdminEndpoints.Done(() => store.DeleteExpense(http.CurrentUser(), id)));
    }
}
