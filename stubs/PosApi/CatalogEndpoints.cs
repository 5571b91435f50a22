// Stands in for the POS API (the real server is not in this project): categories, products, variant names,
// units and the product bulk import.
using POS.Shared.Dtos;

namespace PosApi;

public static class CatalogEndpoints
{
    public static void MapCatalogEndpoints(this WebApplication app)
    {
        var categories = app.MapGroup("api/categories");
        categories.MapGet("", (int? clientId, int? outletId, HttpContext http, PosStore store) => store.CategoriesOf(http.CurrentUser(), clientId, outletId));
        categories.MapPost("", (CategoryUpsertDto model, HttpContext http, PosStore store) => store.SaveCategory(http.CurrentUser(), 0, model));
        categories.MapPut("{id:int}", (int id, CategoryUpsertDto model, HttpContext http, PosStore store) => store.SaveCategory(http.CurrentUser(), id, model));
        categories.MapDelete("{id:int}", (int id, HttpContext http, PosStore store) =>
        {
            store.DeleteCategory(http.CurrentUser(), id);
            return Results.NoContent();
        });

        var products = app.MapGroup("api/products");
        products.MapGet("", (string? search, int? categoryId, int? clientId, int? outletId, HttpContext http, PosStore store)
            => store.ProductsOf(http.CurrentUser(), search, categoryId, clientId, outletId));
        products.MapGet("variant-names", (HttpContext http, PosStore store) => store.VariantNamesOf(http.CurrentUser()));
        products.MapGet("uoms", (HttpContext http, PosStore store) => store.UomsOf(http.CurrentUser()));
        products.MapPost("", (ProductUpsertDto model, HttpContext http, PosStore store) => store.SaveProduct(http.CurrentUser(), 0, model));
        products.MapPut("{id:int}", (int id, ProductUpsertDto model, HttpContext http, PosStore store) => store.SaveProduct(http.CurrentUser(), id, model));
        products.MapPost("bulk-import", (ProductBulkImportRequestDto request, HttpContext http, PosStore store) => store.BulkImport(http.CurrentUser(), request));
        products.MapDelete("{id:int}", (int id, HttpContext http, PosStore store) =>
        {
            store.DeleteProduct(http.CurrentUser(), id);
            return Results.NoContent();
        });
    }
}
