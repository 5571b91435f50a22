/*
 * Sends a signed-in user who opens /pos to the matching point-of-sale screen and shows a loading
 * card while it decides. On initialization it fetches the workspace experience settings and the
 * current user. Users without POS access go to the dashboard. Everyone else gets food billing,
 * retail POS or the dashboard, chosen from the workspace's preference and capability flags. Every
 * navigation replaces the current history entry.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using POS.Shared.Components.Layout;
using POS.Shared.Services;
using POS.Shared.Dtos;
using System.Linq;

namespace POS.Shared.Components.Pages;

[Authorize]
[Route("/pos")]
[Layout(typeof(PosMainLayout))]
public class PosEntryPage : ComponentBase
{
    [Inject] private IClientAuthService AuthService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private WorkspaceApiClient WorkspaceApiClient { get; set; } = default!;

    /// <summary>
    /// Renders only a static waiting card with an indeterminate progress bar, since the page exists
    /// solely to redirect once OnInitializedAsync finishes.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pos-entry-shell");
        __builder.AddMarkupContent(2, "<div class=\"pos-entry-orbit\"><span></span><span></span><span></span></div>\n    <img src=\"branding/zippibill-icon.svg\" alt=\"ZippiBill\">\n    ");
        __builder.AddMarkupContent(3, "<strong>Preparing your counter</strong>\n    ");
        __builder.AddMarkupContent(4, "<small>Loading the right POS experience for this business…</small>\n    ");
        __builder.OpenComponent<MudBlazor.MudProgressLinear>(5);
        __builder.AddComponentParameter(6, "Indeterminate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(7, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
        __builder.AddComponentParameter(8, "Rounded", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n\n");
        __builder.AddMarkupContent(10, "<style>\n    .pos-entry-shell { width:min(420px,calc(100% - 32px)); margin:12vh auto; padding:42px; text-align:center; border:1px solid rgba(109,40,217,.14); border-radius:28px; background:radial-gradient(circle at 50% 0,rgba(124,58,237,.13),transparent 42%),#fff; box-shadow:0 28px 70px rgba(30,41,59,.14); }\n    .pos-entry-shell img { width:64px; height:64px; }\n    .pos-entry-shell strong,.pos-entry-shell small { display:block; }\n    .pos-entry-shell strong { margin-top:18px; color:#111827; font-size:22px; }\n    .pos-entry-shell small { margin:7px 0 22px; color:#64748b; }\n</style>");
    }

    protected override async Task OnInitializedAsync()
    {
        // The experience request is awaited before the user check, so it runs even for users who
        // are then redirected to the dashboard.
        var experience = await this.WorkspaceApiClient.GetExperienceAsync();
        var user = await this.AuthService.GetCurrentUserAsync();
        // Access needs any one of the SuperAdmin user type, the OWNER role, the wildcard
        // permission or pos.open, all compared case-insensitively; a null user always falls
        // through to the dashboard.
        if (user is null || !(user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
            || user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
            || user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
            || user.PermissionCodes.Contains("pos.open", StringComparer.OrdinalIgnoreCase)))
        {
            // Passing replace: true keeps this loading page out of browser history, so Back does
            // not land here again.
            this.Navigation.NavigateTo("/dashboard", forceLoad: false, replace: true);
            return;
        }
        var data = experience.Data ?? new WorkspaceExperienceDto();
        // For example, a preference of "food" with CanUseFoodPos true gives /billing. The same
        // preference with CanUseFoodPos false and CanUseRetailPos true gives /retail-pos. With
        // neither flag set, the result is /dashboard.
        var target = string.Equals(data.PreferredPosExperience, "Food", StringComparison.OrdinalIgnoreCase) && data.CanUseFoodPos
            ? "/billing"
            : data.CanUseRetailPos ? "/retail-pos" : "/dashboard";
        this.Navigation.NavigateTo(target, forceLoad: false, replace: true);
    }
}
