/*
 * Renders a layout that places MudBlazor's theme, dialog, snackbar and popover providers ahead of
 * the routed page body, with the render tree built by hand.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace POS.Shared.Components.Layout
{
    public class AuthLayout : LayoutComponentBase
    {
        /// <summary>
        /// Static, so every render of this layout passes the same theme instance rather than
        /// building a new one each time.
        /// </summary>
        internal static readonly MudTheme _theme = new MudTheme()
        {
            PaletteLight = new PaletteLight
            {
                Primary = "#14532d",
                Secondary = "#0f766e",
                Tertiary = "#ea580c",
                Background = "#f5f5f4",
                Surface = "#ffffff",
                Success = "#15803d",
                Warning = "#c2410c"
            },
            LayoutProperties = new LayoutProperties
            {
                DefaultBorderRadius = "16px"
            }
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers 0 to 9 are fixed literals so Blazor's diffing can match each
            // frame across renders.
            builder.OpenComponent<MudThemeProvider>(0);
            builder.AddComponentParameter(1, "Theme", _theme);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudDialogProvider>(3);
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n");
            builder.OpenComponent<MudSnackbarProvider>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\n");
            builder.OpenComponent<MudPopoverProvider>(7);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n\n");
            // The page body is added after all the providers.
            builder.AddContent(9, Body);
        }
    }
}
