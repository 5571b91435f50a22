/*
 * Fills the product edit dialog through the Type, Pick and Click helpers, addressing fields by
 * their labels, and checks the ProductUpsertDto that Save returns. It checks the name, category,
 * price, unit, tax fields and a single variant.
 */
using Bunit;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Tests.Products;

namespace POS.Tests.Dialogs;

public class ProductEditDialogTests : CatalogPageTest
{
    [Fact]
    public async Task What_the_user_fills_in_comes_back_as_the_product()
    {
        RenderAllProviders();
        var taxRules = new List<TaxRuleDto>
        {
            new() { Id = 1, Name = "GST 5", GstPercent = 5, IsDefault = true },
            new() { Id = 2, Name = "GST 18", GstPercent = 18 }
        };
        // These parameters are keyed by name strings, so a renamed dialog parameter would surface
        // only when the test runs, not at compile time.
        var parameters = new DialogParameters
        {
            ["Model"] = new ProductUpsertDto { ClientTenantId = 1 },
            ["Categories"] = new List<CategoryDto> { new() { Id = 7, Name = "Beverages", OutletId = 1 }, new() { Id = 8, Name = "Starters", OutletId = 1 } },
            ["ClientOptions"] = new List<ClientTenantDto>(),
            ["OutletOptions"] = new List<OutletDto> { new() { Id = 1, Name = "Main Outlet", Code = "MAIN", ClientTenantId = 1, IsActive = true } },
            ["SelectedOutletId"] = 1,
            ["IsSuperAdmin"] = false,
            ["VariantNames"] = new List<string> { "Large" },
            ["Uoms"] = new List<ProductUomDto> { new() { Code = "Pc", Name = "Pc", IsActive = true }, new() { Code = "L", Name = "L", IsActive = true } },
            ["TaxRules"] = taxRules,
            ["BusinessProfileCode"] = "RESTAURANT_CAFE"
        };
        // The dialog reference is kept so its result can be awaited after Save.
        var dialog = await Dialogs.InvokeAsync(() => Service<IDialogService>().ShowAsync<ProductEditDialog>(string.Empty, parameters));

        Type(Dialogs, "Product name", "Masala Chai");
        Pick(Dialogs, "Menu category", "Beverages");
        Type(Dialogs, "Selling price", "25");
        Pick(Dialogs, "Tax rule", "GST 18");
        Pick(Dialogs, "Unit", "L");
        Click(Dialogs, "Add variant");
        // "Lar" is typed to filter the variant list before "Large" is picked.
        Pick(Dialogs, "Variant", "Large", type: "Lar");
        Type(Dialogs, "Selling", "35");
        Click(Dialogs, "Save");

        var product = Assert.IsType<ProductUpsertDto>((await dialog.Result)!.Data);
        Assert.Equal(("Masala Chai", 7, 25m, "L"), (product.Name, product.CategoryId, product.SellingPrice, product.Uom));
        // Picking the GST 18 rule is expected to yield a CGST + SGST type, an 18 rate and a zero
        // cess.
        Assert.Equal(("CGST + SGST", 18m, 0m), (product.GstType, product.TaxRate, product.CessRate));
        var variant = Assert.Single(product.Variants);
        // Only a name and a price were entered, yet the sole variant is expected back as the
        // default and as stock-tracked.
        Assert.Equal(("Large", 35m, true, true), (variant.Name, variant.SellingPrice, variant.IsDefault, variant.TrackStock));
    }
}
