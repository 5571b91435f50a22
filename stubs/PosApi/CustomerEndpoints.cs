// Stands in for the POS API (the real server is not in this project): customers list, save and delete.
using POS.Shared.Dtos;

namespace PosApi;

public static class CustomerEndpoints
{
    public static void MapCustomerEndpoints(this WebApplication app)
    {
        var customers = app.MapGroup("api/customers");
        customers.MapGet("", (HttpContext http, PosStore store) => store.CustomersOf(http.CurrentUser()));
        customers.MapPost("", (CustomerUpsertDto model, HttpContext http, PosStore store) => store.SaveCustomer(http.CurrentUser(), 0, model));
        customers.MapPut("{id:int}", (int id, CustomerUpsertDto model, HttpContext http, PosStore store) => store.SaveCustomer(http.CurrentUser(), id, model));
        customers.MapDelete("{id:int}", (int id, HttpContext http, PosStore store) =>
        {
            store.DeleteCustomer(http.CurrentUser(), id);
            return Results.NoContent();
        });
    }
}
