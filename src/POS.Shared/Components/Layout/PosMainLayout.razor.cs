/*
 * Main POS layout, built directly in BuildRenderTree. It hosts the MudBlazor theme, dialog,
 * snackbar and popover providers. A dense app bar holds one button per Links entry, followed by a
 * sign-out button, and the routed page Body goes inside a main element. Signing out logs out
 * through IClientAuthService and then forces a full reload to /login.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Layout;

public class PosMainLayout : LayoutComponentBase
{
    /// <summary>
    /// Buttons appear left to right in this order. Each href also serves as the button's render
    /// key, so the hrefs must stay unique.
    /// </summary>
    private static readonly (string Href, string Label)[] Links =
    [
        ("/pos", "POS"),
        ("/products", "Products"),
        ("/customers", "Customers"),
        ("/inventory", "Inventory"),
        ("/reports", "Reports"),
        ("/reports/sales", "Sales"),
        ("/reports/tax", "GST"),
        ("/captain", "Captain")
    ];

    [Inject] private IClientAuthService AuthService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    private async Task SignOutAsync()
    {
        await AuthService.LogoutAsync();
        // forceLoad reloads the whole page, which drops all in-memory component state after
        // logout.
        Navigation.NavigateTo("/login", forceLoad: true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals for each call site, as Blazor's diffing expects.
        // Reusing 10–14 inside the loop works because each iteration is keyed.
        builder.OpenComponent<MudThemeProvider>(0);
        // Uses the same theme object that AuthLayout holds, so both layouts look alike.
        builder.AddComponentParameter(1, "Theme", AuthLayout._theme);
        builder.CloseComponent();
        // These providers must be in the layout for MudBlazor dialogs (and the IMudDialogInstance
        // they cascade), snackbars and popovers to render.
        builder.OpenComponent<MudDialogProvider>(2);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(3);
        builder.CloseComponent();
        builder.OpenComponent<MudPopoverProvider>(4);
        builder.CloseComponent();

        builder.OpenComponent<MudAppBar>(5);
        builder.AddComponentParameter(6, "Fixed", false);
        builder.AddComponentParameter(7, "Dense", true);
        builder.AddComponentParameter(8, "Elevation", 1);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(bar =>
        {
            foreach (var (href, label) in Links)
            {
                bar.OpenComponent<MudButton>(10);
                // Keying by href lets the differ match each button to its link when the list is
                // re-rendered.
                bar.SetKey(href);
                bar.AddComponentParameter(11, "Href", href);
                bar.AddComponentParameter(12, "Color", Color.Inherit);
                bar.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, label)));
                bar.CloseComponent();
            }

            bar.OpenComponent<MudSpacer>(15);
            bar.CloseComponent();
            bar.OpenComponent<MudButton>(16);
            bar.AddComponentParameter(17, "Color", Color.Inherit);
            bar.AddComponentParameter(18, "StartIcon", Icons.Material.Filled.Logout);
            // The callback is created with this layout as receiver, so the layout re-renders after
            // SignOutAsync completes.
            bar.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOutAsync));
            bar.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "Sign out")));
            bar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(22, "main");
        builder.AddAttribute(23, "class", "pos-main-content");
        builder.AddContent(24, Body);
        builder.CloseElement();
    }
}
