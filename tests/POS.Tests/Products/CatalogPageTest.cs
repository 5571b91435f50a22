using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Products;

/// <summary>Drives the MudBlazor fields of the products and customers pages and their dialogs as a user does: by label.</summary>
public abstract class CatalogPageTest : PosPageTest
{
    /// <summary>
    /// Set by RenderAllProviders and null until then, so render the providers before any helper
    /// that reads them.
    /// </summary>
    protected IRenderedComponent<MudPopoverProvider> Popovers { get; private set; } = null!;
    protected IRenderedComponent<MudSnackbarProvider> Snackbars { get; private set; } = null!;
    protected IRenderedComponent<MudDialogProvider> Dialogs { get; private set; } = null!;

    /// <summary>Signs the owner in and gives the seed outlet tax rules GST 5 (default) and GST 18 and the categories Beverages and Starters.</summary>
    protected async Task<int> SeedCatalogAsync()
    {
        await SignInAsync();
        var admin = Service<OwnerAdminApiClient>();
        // Single() fails the test if the signed-in owner sees more than one outlet.
        var outletId = (await admin.GetOutletsAsync()).Data!.Single().Id;
        await admin.SaveTaxRuleAsync(new TaxRuleUpsertDto { Name = "GST 5", GstPercent = 5, IsDefault = true });
        await admin.SaveTaxRuleAsync(new TaxRuleUpsertDto { Name = "GST 18", GstPercent = 18 });
        foreach (var name in new[] { "Beverages", "Starters" })
        {
            await Service<CategoriesApiClient>().SaveAndReturnAsync(new CategoryUpsertDto { Name = name, OutletId = outletId });
        }

        return outletId;
    }

    protected async Task<List<ProductDto>> ProductsAsync() => (await Service<ProductsApiClient>().GetAllAsync()).Data!;

    protected IRenderedComponent<ProductsPage> RenderProductsPage()
    {
        RenderAllProviders();
        var cut = Render<ProductsPage>();
        // Waits for the loader to go so the rows found next come from the loaded data, not the
        // empty first render.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".product-list-loader")));
        return cut;
    }

    protected static string Names(IRenderedComponent<ProductsPage> cut)
        => string.Join(", ", cut.FindAll(".product-row .product-title-line strong").Select(e => e.TextContent));

    protected void RenderAllProviders()
    {
        // Pick waits on Popovers, so the providers must be rendered before any select, dialog or
        // snackbar is used.
        Popovers = Render<MudPopoverProvider>();
        Snackbars = Render<MudSnackbarProvider>();
        Dialogs = Render<MudDialogProvider>();
    }

    /// <summary>Waits until the renderer has finished what it is doing (an event handler's last render), so no element found next is stale.</summary>
    protected void Settle() => Dialogs.InvokeAsync(() => { }).GetAwaiter().GetResult();

    /// <summary>
    /// The messages of all open snackbars, joined by " | ", or an empty string when none is shown.
    /// </summary>
    protected string SnackbarText => string.Join(" | ", Snackbars.FindAll(".mud-snackbar-content-message").Select(e => e.TextContent.Trim()));

    protected IElement Field<T>(IRenderedComponent<T> cut, string label, int index = 0) where T : IComponent
    {
        Settle();
        // Waits until at least index + 1 fields carry the label, since a field can appear only
        // after an earlier change renders it.
        cut.WaitForAssertion(() => Assert.True(Labelled(cut.FindAll(".mud-input-control"), label).Count() > index, $"No field {label}"));
        return Labelled(cut.FindAll(".mud-input-control"), label).ElementAt(index);
    }

    protected static IElement Field(IElement scope, string label) => Labelled(scope.QuerySelectorAll(".mud-input-control"), label).First();

    private static IEnumerable<IElement> Labelled(IEnumerable<IElement> controls, string label)
        => controls.Where(c => c.QuerySelector("label")?.TextContent.Trim().TrimEnd('*') == label);

    protected void Type<T>(IRenderedComponent<T> cut, string label, string value, int index = 0) where T : IComponent
        => Field(cut, label, index).QuerySelector("input, textarea")!.Change(value);

    protected static void Type(IElement scope, string label, string value) => Field(scope, label).QuerySelector("input, textarea")!.Change(value);

    /// <summary>Opens a select (or types into an autocomplete) and clicks the item showing <paramref name="item"/>.</summary>
    protected void Pick<T>(IRenderedComponent<T> cut, string label, string item, string? type = null, int index = 0) where T : IComponent
        => PickIn(Field(cut, label, index), item, type);

    protected void PickIn(IElement control, string item, string? type = null)
    {
        // A select opens on mouse down; an autocomplete lists its items only after text is typed.
        if (type is null) control.MouseDown();
        else control.QuerySelector("input")!.Input(type);
        // Clicks the first open item whose text contains the item, so an item that is a substring
        // of an earlier item picks the wrong one.
        Popovers.WaitForAssertion(() => Popovers.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(item)).Click());
    }

    /// <summary>Clicks the button showing <paramref name="text"/> without waiting for its handler (which may wait on a dialog).</summary>
    protected void Click<T>(IRenderedComponent<T> cut, string text, int index = 0) where T : IComponent
    {
        Settle();
        cut.WaitForAssertion(() => Assert.True(cut.FindAll("button").Count(b => b.TextContent.Trim() == text) > index, $"No button {text}"));
        // Finds and clicks in one renderer turn, so the button cannot go stale between the two.
        cut.InvokeAsync(() => cut.FindAll("button").Where(b => b.TextContent.Trim() == text).ElementAt(index).Click()).GetAwaiter().GetResult();
    }
}
