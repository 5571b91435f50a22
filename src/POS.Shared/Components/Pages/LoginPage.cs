/*
 * Renders the sign-in screen as a hand-built render tree made of a static brand panel, an inline
 * style block and a card that holds either a session-restore spinner or the password/PIN form. On
 * shells that are desktop-like and support a hub, the card also shows a hub status panel.
 * OnInitializedAsync decides whether to redirect an already authenticated user or reveal the form.
 * After the first render, RefreshLoginHubsAsync fills _loginHubStatus, _discoveredHubs and
 * _selectedHubId, and the computed Hub* properties read those fields on every render. LoginAsync
 * validates PIN input, calls the auth service under a minimum 1.2 second wait, records the user
 * with the connectivity service, then navigates to the URL that GetPostLoginUrl has sanitized.
 */
namespace POS.Shared.Components.Pages;

using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Sign-in page with password or PIN login and Outlet Hub discovery.
/// </summary>
[AllowAnonymous]
[Layout(typeof(AuthLayout))]
[Route("/login")]
public class LoginPage : ComponentBase
{
    /// <summary>
    /// Serves hub refresh, status, discovery and selection for the hub card. It also records the
    /// signed-in user after a successful login, and that call happens whether or not the hub card
    /// is shown.
    /// </summary>
    [Inject]
    private IOutletConnectivityService OutletConnectivity { get; set; } = default!;

    /// <summary>
    /// Supplies the device and shell flags that choose the layout class in LoginShellClass and gate
    /// both hub card rendering and hub discovery through ShowOutletHubSignInStatus.
    /// </summary>
    [Inject]
    private IAppShellProfile AppShellProfile { get; set; } = default!;

    /// <summary>
    /// Read once in OnInitializedAsync, after the auth service call finishes, to decide whether the
    /// visitor is already signed in and should be redirected.
    /// </summary>
    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

    /// <summary>
    /// Cleared when the page initializes and before each login attempt, so messages from an earlier
    /// page or attempt do not stay on screen. Warnings for a short PIN, a failed login and an
    /// unresponsive hub are added here.
    /// </summary>
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Used only by OpenPinDialPadAsync to show the PIN dial pad dialog.
    /// </summary>
    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Performs the post-login redirect. Its BaseUri also supplies the host and port that
    /// GetPostLoginUrl compares against absolute return URLs.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IClientAuthService AuthService { get; set; } = default!;

    /// <summary>
    /// Bound from the query string and never navigated to directly; every use passes through
    /// GetPostLoginUrl, which falls back to /dashboard for anything it rejects.
    /// </summary>
    [SupplyParameterFromQuery]
    public string? ReturnUrl { get; set; }

    /// <summary>
    /// The single request object bound to both text fields and passed unchanged to
    /// AuthService.LoginAsync. Password holds either the password or the PIN, depending on the
    /// current mode.
    /// </summary>
    private readonly LoginRequestDto _model = new();
    /// <summary>
    /// Guards LoginAsync against overlapping submits, for example Enter in the secret field
    /// followed by a click. It also disables the submit button and shows the inline "Signing you
    /// in" loader.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Switches the secret field label, its max length (8 or 120), the dial pad button, the submit
    /// caption and PIN normalization in LoginAsync.
    /// </summary>
    private bool _isPinLogin;
    /// <summary>
    /// Starts true so the first render shows "Restoring session..." instead of the form. It is
    /// cleared only when the visitor is not authenticated; on the redirect path it stays true, so
    /// the form is never built before navigation.
    /// </summary>
    private bool _isCheckingSession = true;
    /// <summary>
    /// Acts as a reentrancy guard for RefreshLoginHubsAsync. While set, the Find again button is
    /// disabled, a spinner replaces the hub icon and the title and detail show the searching text.
    /// </summary>
    private bool _hubDiscoveryBusy;
    /// <summary>
    /// Set while SelectHubAsync runs for a user's choice, which disables the hub select so a second
    /// pick cannot start during the request.
    /// </summary>
    private bool _hubSelectionBusy;
    /// <summary>
    /// Holds the status of the hub currently connected for sign-in. When it is non-null, the card
    /// uses the connected class, icon and text; when it is null, the card falls back to the
    /// discovery list.
    /// </summary>
    private OutletHubStatusDto? _loginHubStatus;
    /// <summary>
    /// Starts empty and is replaced as a whole by each discovery. A failed discovery resets it to
    /// empty, so its Count decides between the "found" and "cloud" card states.
    /// </summary>
    private IReadOnlyList<OutletHubDiscoveryDto> _discoveredHubs = Array.Empty<OutletHubDiscoveryDto>();
    /// <summary>
    /// Holds the hub id chosen in the select, compared case-insensitively with discovered ids. It
    /// is empty when nothing is selected, in which case no facts grid is shown.
    /// </summary>
    private string _selectedHubId = string.Empty;

    /// <summary>
    /// Both flags must be true. The flag gates BuildHubCard and also the first-render discovery, so
    /// phone, tablet or cloud-only shells never call the connectivity service before login.
    /// </summary>
    private bool ShowOutletHubSignInStatus =>
        AppShellProfile.SupportsOutletHub && AppShellProfile.IsDesktopLike;

    /// <summary>
    /// Case-insensitive lookup of _selectedHubId in the current discovery list. It returns null
    /// when the id is not in the list, which hides the facts grid and sends HubStatusDetail to its
    /// first-entry fallback.
    /// </summary>
    private OutletHubDiscoveryDto? SelectedDiscoveredHub =>
        _discoveredHubs.FirstOrDefault(hub => string.Equals(hub.HubId, _selectedHubId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Chooses the CSS modifier that pairs with the .login-hub-card.is-* rules. A connected status
    /// takes precedence over discovered hubs; with no status and two hubs found the result is
    /// "is-found", and with neither it is "is-cloud".
    /// </summary>
    private string HubCardClass =>
        _loginHubStatus is not null
            ? "is-connected"
            : _discoveredHubs.Count > 0
                ? "is-found"
                : "is-cloud";

    /// <summary>
    /// Checks the states in this order: searching, connected (ready or setup pending, by
    /// IsOperationalDataReady), a count of discovered hubs, then cloud. The plural is added only
    /// for counts other than one, so 1 gives "1 Outlet Hub found" and 3 gives "3 Outlet Hubs
    /// found".
    /// </summary>
    private string HubStatusTitle =>
        _hubDiscoveryBusy
            ? "Finding your Outlet Hub"
            : _loginHubStatus is not null
                ? _loginHubStatus.IsOperationalDataReady
                    ? "Outlet Hub connected"
                    : "Outlet Hub found - setup pending"
                : _discoveredHubs.Count > 0
                    ? $"{_discoveredHubs.Count} Outlet Hub{(_discoveredHubs.Count == 1 ? string.Empty : "s")} found"
                    : "Cloud sign-in ready";

    /// <summary>
    /// Uses the same precedence as HubStatusTitle, so the detail line always describes the same
    /// state as the bold title above it.
    /// </summary>
    private string HubStatusDetail
    {
        get
        {
            if (_hubDiscoveryBusy)
            {
                return "Searching this private network securely...";
            }

            if (_loginHubStatus is not null)
            {
                // A connected hub with a blank outlet name is described by a generic workspace
                // label, followed by the hub name after the separator.
                var outletName = string.IsNullOrWhiteSpace(_loginHubStatus.OutletName)
                    ? "Local outlet workspace"
                    : _loginHubStatus.OutletName;
                return $"{outletName} | {_loginHubStatus.HubName}";
            }

            // Prefers the hub picked in the select. If the selection no longer matches any entry,
            // the first discovered hub is described instead.
            var discovered = SelectedDiscoveredHub ?? _discoveredHubs.FirstOrDefault();
            if (discovered is not null)
            {
                var outletName = string.IsNullOrWhiteSpace(discovered.OutletName)
                    ? "Ready to pair after sign-in"
                    : discovered.OutletName;
                // Shows the local API address of an unconnected discovered hub; a blank outlet
                // name means the hub has not been paired yet.
                return $"{outletName} | {discovered.LocalApiBaseUrl}";
            }

            // Reached when no search is running, no hub is connected and the list is empty, which
            // includes the state left by a failed discovery, because the catch block clears both
            // fields.
            return "Hub not found on this network. Sign in online or try again.";
        }
    }

    /// <summary>
    /// Supplies SVG path markup for MudIcon, with one variant each for the connected, found and
    /// cloud states in the same precedence as HubCardClass. While a search runs, BuildHubCard shows
    /// a spinner instead and this value is not read.
    /// </summary>
    private string HubStatusIcon =>
        _loginHubStatus is not null
            ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.2 5.9l.8-.8C19.6 3.7 17.8 3 16 3s-3.6.7-5 2.1l.8.8C13 4.8 14.5 4.2 16 4.2s3 .6 4.2 1.7zm-.9.8c-.9-.9-2.1-1.4-3.3-1.4s-2.4.5-3.3 1.4l.8.8c.7-.7 1.6-1 2.5-1 .9 0 1.8.3 2.5 1l.8-.8zM19 13h-2V9h-2v4H5c-1.1 0-2 .9-2 2v4c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2v-4c0-1.1-.9-2-2-2zM8 18H6v-2h2v2zm3.5 0h-2v-2h2v2zm3.5 0h-2v-2h2v2z\"/>"
            : _discoveredHubs.Count > 0
                ? "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M11,14c0-3.36,2.64-6,6-6c2.2,0,4.08,1.13,5.13,2.86L24,8.98C20.93,5.9,16.69,4,12,4C7.31,4,3.07,5.9,0,8.98L12,21 l1.86-1.87C12.14,18.09,11,16.2,11,14z\"/></g><g><path d=\"M21,14c0-2.24-1.76-4-4-4s-4,1.76-4,4c0,2.24,1.76,4,4,4c0.75,0,1.44-0.21,2.03-0.56L21.59,20L23,18.59l-2.56-2.56 C20.79,15.44,21,14.75,21,14z M15,14c0-1.12,0.88-2,2-2s2,0.88,2,2c0,1.12-0.88,2-2,2S15,15.12,15,14z\"/></g></g></g>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM10 17l-3.5-3.5 1.41-1.41L10 14.17 15.18 9l1.41 1.41L10 17z\"/>";

    /// <summary>
    /// Builds the shell's three-part class. The phone check runs before the tablet check, and
    /// anything else counts as desktop; for example, a tablet with hub support gives "login-shell
    /// login-shell-tablet login-shell-installed". The cloud-plus-desktop pair is what the
    /// translateY media rule in LoginStyles targets.
    /// </summary>
    private string LoginShellClass =>
        "login-shell " +
        (AppShellProfile.IsPhone ? "login-shell-phone" : AppShellProfile.IsTablet ? "login-shell-tablet" : "login-shell-desktop") +
        " " +
        (AppShellProfile.SupportsOutletHub ? "login-shell-installed" : "login-shell-cloud");

    /// <summary>
    /// SVG path markup passed to MudIcon for the "Secure sign-in" badge; it is used in both the
    /// wide and the narrow badge rows.
    /// </summary>
    private const string SecureBadgeIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";

    /// <summary>
    /// SVG markup used as the start adornment of the username field.
    /// </summary>
    private const string UserFieldIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>
    /// SVG markup used as the start adornment of the password or PIN field in both modes.
    /// </summary>
    private const string SecretFieldIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";

    /// <summary>
    /// SVG markup for the start icon of the PIN dial pad button, which exists only in PIN mode.
    /// </summary>
    private const string DialPadIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 19c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zM6 1c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12-8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm-6 8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    /// <summary>
    /// SVG markup for the start icon of the main submit button.
    /// </summary>
    private const string SignInIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>";

    /// <summary>
    /// Written into the document head through HeadContent. It carries a description meta tag and a
    /// robots tag that asks crawlers not to index, follow or archive the page.
    /// </summary>
    private const string HeadMarkup =
        "<meta name=\"description\" content=\"Secure sign in for authorized GaldaNo business users.\">\n    <meta name=\"robots\" content=\"noindex,nofollow,noarchive\">";

    /// <summary>
    /// The static left-hand brand panel, added as raw markup with no bound values. Its two stacked
    /// artwork images are crossfaded by the keyframe rules in LoginStyles, and the max-width 900
    /// media rule hides the story and artwork blocks.
    /// </summary>
    private const string BrandPanelMarkup =
        "<section class=\"login-brand-panel\"><div class=\"login-brand-content\"><div class=\"login-logo\"><img class=\"login-logo-brand\" src=\"/branding/galdano-login-light-tight.png?v=20260714-tight-logo\" alt=\"GaldaNo\"></div>\n            <div class=\"login-brand-story\"><div class=\"login-brand-eyebrow\">One platform · every business</div>\n                <div class=\"login-brand-capabilities\" aria-label=\"GaldaNo business capabilities\"><span>Restaurant &amp; café</span>\n                    <span>Retail &amp; inventory</span>\n                    <span>Multi-outlet ready</span></div></div>\n            <div class=\"login-artwork-stage\" aria-hidden=\"true\"><img class=\"login-artwork login-artwork-cafe\" src=\"/marketing/login-cafe-transparent.png?v=20260726\" alt>\n                <img class=\"login-artwork login-artwork-retail\" src=\"/marketing/login-retail-transparent.png?v=20260726\" alt></div></div></section>\n\n    ";

    /// <summary>
    /// Emitted as markup inside the component on every render rather than loaded as a stylesheet,
    /// so its selectors must match the class names set in the builder methods. Shell modifiers
    /// (phone, tablet, desktop, installed, cloud) combine with width, height and orientation
    /// queries. The two artwork images share a 14 second cycle: the first is visible from 0 to 42
    /// percent and the second from 50 to 92 percent. Under reduced motion, only the first image is
    /// shown and neither animates.
    /// </summary>
    private const string LoginStyles = """
<style>
    .login-shell {
        min-height: 100vh;
        display: grid;
        grid-template-columns: minmax(0, 1.08fr) minmax(420px, .92fr);
        background:
            radial-gradient(circle at 78% 14%, rgba(45,212,191,.10), transparent 14%),
            radial-gradient(circle at 92% 88%, rgba(245,158,11,.06), transparent 16%),
            linear-gradient(135deg, #f8fafc 0%, #edf3ef 100%);
        color: #0f172a;
    }

    .login-brand-panel {
        position: relative;
        display: flex;
        flex-direction: column;
        justify-content: center;
        align-items: stretch;
        padding: 48px 60px 34px;
        background:
            radial-gradient(circle at 16% 18%, rgba(56,189,248,.18), transparent 20%),
            radial-gradient(circle at 82% 76%, rgba(45,212,191,.20), transparent 24%),
            linear-gradient(155deg, #071019 0%, #0b1b2c 34%, #0b3a31 68%, #106f60 100%);
        color: #fff;
        overflow: hidden;
    }

    .login-brand-panel::after {
        content: "";
        position: absolute;
        width: 560px;
        height: 560px;
        right: -210px;
        bottom: -260px;
        background: rgba(255,255,255,.05);
        border-radius: 50%;
        filter: blur(2px);
    }

    .login-brand-panel::before {
        content: "";
        position: absolute;
        inset: auto -80px 56px auto;
        width: 280px;
        height: 280px;
        border-radius: 36px;
        border: 1px solid rgba(255,255,255,.08);
        background: linear-gradient(180deg, rgba(255,255,255,.12), rgba(255,255,255,.02));
        transform: rotate(18deg);
    }

    .login-logo {
        position: relative;
        z-index: 1;
        display: inline-flex;
        align-items: center;
        gap: 10px;
        margin-bottom: 0;
        font-size: 14px;
        font-weight: 900;
        letter-spacing: .08em;
        text-transform: uppercase;
    }

    .login-logo .material-icons {
        width: 44px;
        height: 44px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border-radius: 16px;
        background: linear-gradient(180deg, rgba(255,255,255,.16), rgba(255,255,255,.05));
        box-shadow:
            inset 0 1px 0 rgba(255,255,255,.18),
            0 18px 32px rgba(15,23,42,.24);
    }

    .login-logo-brand {
        display: block;
        width: min(272px, 74vw);
        height: 76px;
        object-fit: contain;
        object-position: left center;
        opacity: .94;
        filter: drop-shadow(0 18px 34px rgba(2, 8, 23, .28));
    }

    .login-brand-content {
        position: relative;
        z-index: 1;
        width: min(100%, 820px);
        margin-inline: auto;
    }

    @media (min-width: 901px) {
        .login-shell-cloud.login-shell-desktop .login-logo,
        .login-shell-cloud.login-shell-desktop .login-brand-story {
            transform: translateY(-16px);
        }
    }

    .login-brand-story {
        margin-top: 10px;
    }

    .login-brand-eyebrow {
        display: inline-flex;
        align-items: center;
        gap: 9px;
        color: #7dd3c7;
        font-size: 11px;
        font-weight: 900;
        letter-spacing: .16em;
        text-transform: uppercase;
    }

    .login-brand-eyebrow::before {
        content: "";
        width: 28px;
        height: 2px;
        border-radius: 999px;
        background: linear-gradient(90deg, #2dd4bf, #fbbf24);
        box-shadow: 0 0 18px rgba(45,212,191,.52);
    }

    .login-brand-capabilities {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        margin-top: 12px;
    }

    .login-brand-capabilities span {
        display: inline-flex;
        align-items: center;
        gap: 7px;
        padding: 7px 10px;
        border: 1px solid rgba(255,255,255,.11);
        border-radius: 999px;
        background: rgba(255,255,255,.065);
        color: rgba(255,255,255,.86);
        font-size: 10px;
        font-weight: 850;
        letter-spacing: .035em;
        backdrop-filter: blur(10px);
    }

    .login-brand-capabilities span::before {
        content: "";
        width: 6px;
        height: 6px;
        border-radius: 50%;
        background: #2dd4bf;
        box-shadow: 0 0 10px rgba(45,212,191,.62);
    }

    .login-artwork-stage {
        position: relative;
        width: 100%;
        height: clamp(300px, 46vh, 500px);
        margin-top: -6px;
        isolation: isolate;
    }

    .login-artwork-stage::after {
        content: "";
        position: absolute;
        z-index: -1;
        inset: auto 8% 4% 8%;
        height: 22%;
        border-radius: 50%;
        background: rgba(2,8,23,.42);
        filter: blur(34px);
    }

    .login-artwork {
        position: absolute;
        inset: 0;
        width: 100%;
        height: 100%;
        object-fit: contain;
        object-position: center bottom;
        filter: drop-shadow(0 22px 28px rgba(2,8,23,.30));
        will-change: opacity, transform;
    }

    .login-artwork-cafe {
        animation: loginCafeScene 14s ease-in-out infinite;
    }

    .login-artwork-retail {
        animation: loginRetailScene 14s ease-in-out infinite;
    }

    @keyframes loginCafeScene {
        0%, 42% {
            opacity: 1;
            transform: translateY(0) scale(1);
        }
        50%, 92% {
            opacity: 0;
            transform: translateY(5px) scale(.985);
        }
        100% {
            opacity: 1;
            transform: translateY(0) scale(1);
        }
    }

    @keyframes loginRetailScene {
        0%, 42% {
            opacity: 0;
            transform: translateY(5px) scale(.985);
        }
        50%, 92% {
            opacity: 1;
            transform: translateY(0) scale(1);
        }
        100% {
            opacity: 0;
            transform: translateY(5px) scale(.985);
        }
    }

    .login-hero {
        position: relative;
        z-index: 1;
        max-width: 500px;
        display: none;
    }

    .login-hero h1 {
        margin: 0;
        font-size: 62px;
        line-height: 66px;
        font-weight: 900;
        letter-spacing: -.03em;
    }

    .login-hero p {
        margin: 20px 0 0;
        max-width: 290px;
        color: rgba(255,255,255,.74);
        font-size: 16px;
        line-height: 28px;
        font-weight: 700;
    }

    .login-hero-caption {
        display: none;
    }

    .login-hero-accent {
        position: relative;
        z-index: 1;
        display: inline-flex;
        align-items: center;
        gap: 8px;
        margin-bottom: 18px;
        padding: 10px 15px;
        border: 1px solid rgba(255,255,255,.12);
        border-radius: 999px;
        background: rgba(255,255,255,.06);
        color: rgba(255,255,255,.78);
        font-size: 11px;
        font-weight: 900;
        letter-spacing: .12em;
        text-transform: uppercase;
        backdrop-filter: blur(12px);
    }

    .login-brand-mark {
        position: relative;
        z-index: 1;
        display: none;
        width: 112px;
        height: 112px;
        margin-top: 18px;
        border-radius: 34px;
        background:
            linear-gradient(180deg, rgba(255,255,255,.14), rgba(255,255,255,.04)),
            linear-gradient(135deg, rgba(45,212,191,.10), rgba(255,255,255,.03));
        border: 1px solid rgba(255,255,255,.10);
        box-shadow:
            inset 0 1px 0 rgba(255,255,255,.12),
            0 16px 36px rgba(2, 8, 23, .20);
        align-items: center;
        justify-content: center;
    }

    .login-brand-mark::before {
        content: none;
    }

    .login-brand-mark img {
        width: 58px;
        height: 58px;
        object-fit: contain;
        opacity: .94;
        filter: drop-shadow(0 6px 12px rgba(2, 8, 23, .12));
    }

    .login-brand-rail {
        position: relative;
        z-index: 1;
        display: inline-flex;
        align-items: center;
        gap: 12px;
        margin-top: 34px;
        padding: 14px 16px;
        border-radius: 22px;
        background: rgba(255,255,255,.07);
        border: 1px solid rgba(255,255,255,.09);
        box-shadow: inset 0 1px 0 rgba(255,255,255,.08);
    }

    .login-brand-rail span {
        display: inline-flex;
        align-items: center;
        color: rgba(255,255,255,.82);
        font-size: 11px;
        font-weight: 900;
        letter-spacing: .1em;
        text-transform: uppercase;
    }

    .login-brand-rail span + span::before {
        content: "";
        width: 6px;
        height: 6px;
        margin-right: 12px;
        border-radius: 50%;
        background: rgba(255,255,255,.38);
        display: inline-block;
    }

    .login-form-panel {
        display: flex;
        align-items: center;
        justify-content: center;
        padding: 40px 56px;
    }

    .login-card {
        width: min(100%, 452px);
        padding: 34px 34px 28px;
        border: 1px solid rgba(15,23,42,.06);
        border-radius: 32px;
        background: rgba(255,255,255,.96);
        box-shadow:
            0 36px 84px rgba(15,23,42,.14),
            0 0 0 1px rgba(255,255,255,.55) inset;
        position: relative;
        overflow: hidden;
        backdrop-filter: blur(20px);
    }

    .login-card::before {
        content: "";
        position: absolute;
        inset: 0 0 auto 0;
        height: 4px;
        background: linear-gradient(90deg, #0f172a 0%, #14532d 38%, #0f766e 72%, #f59e0b 100%);
    }

    .login-card::after {
        content: "";
        position: absolute;
        inset: -120px -120px auto auto;
        width: 220px;
        height: 220px;
        border-radius: 50%;
        background: radial-gradient(circle, rgba(45,212,191,.14), transparent 68%);
        pointer-events: none;
    }

    .login-card h2 {
        margin: 0;
        font-size: 40px;
        line-height: 42px;
        font-weight: 900;
    }

    .login-card p {
        margin: 8px 0 20px;
        color: #64748b;
        font-weight: 600;
    }

    .login-form-copy {
        max-width: 300px;
    }

    .login-card-topbar {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        margin-bottom: 14px;
        position: relative;
        z-index: 1;
    }

    .login-card-badge {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 8px 12px;
        border-radius: 999px;
        background: #effbf5;
        color: #166534;
        font-size: 11px;
        font-weight: 900;
        letter-spacing: .04em;
        text-transform: uppercase;
    }

    .login-card-badge .material-icons {
        font-size: 16px;
    }

    .login-subline {
        display: none;
    }

    .login-role-note {
        display: none;
        grid-template-columns: 36px minmax(0, 1fr);
        gap: 10px;
        align-items: center;
        margin-top: 14px;
        padding: 12px 14px;
        border-radius: 16px;
        background: linear-gradient(180deg, #edfdf6 0%, #e5faf0 100%);
        color: #14532d;
        font-size: 12px;
        font-weight: 800;
    }

    .login-mobile-badge-row {
        display: none;
    }

    .login-shell-phone {
        background:
            radial-gradient(circle at 18% 10%, rgba(20, 184, 166, .18), transparent 22%),
            linear-gradient(180deg, #071019 0%, #0c1b2b 34%, #eef4f1 34%, #eef4f1 100%);
    }

    .login-shell-phone .login-brand-panel {
        min-height: 256px;
        padding: 48px 18px 42px;
        justify-content: center;
    }

    .login-shell-phone .login-logo {
        margin-bottom: 0;
    }

    .login-shell-phone .login-hero-accent {
        margin-bottom: 12px;
    }

    .login-shell-phone .login-hero h1 {
        font-size: 26px;
        line-height: 30px;
        max-width: 210px;
    }

    .login-shell-phone .login-hero p,
    .login-shell-phone .login-brand-rail {
        display: none;
    }

    .login-shell-phone .login-brand-mark {
        display: inline-flex;
        width: 96px;
        height: 96px;
        margin-top: 14px;
    }

    .login-shell-phone .login-form-panel {
        align-items: flex-start;
        padding: 0 12px 16px;
        margin-top: -40px;
    }

    .login-shell-phone .login-card {
        width: 100%;
        padding: 22px 16px 18px;
        border-radius: 22px;
    }

    .login-shell-phone .login-card-topbar {
        display: none;
    }

    .login-shell-phone .login-mobile-badge-row {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 10px;
        margin-bottom: 10px;
    }

    .login-shell-phone .login-card h2 {
        font-size: 28px;
        line-height: 30px;
    }

    .login-shell-phone .login-card p {
        margin: 8px 0 14px;
        font-size: 13px;
        line-height: 20px;
        max-width: 220px;
    }

    .login-shell-phone .login-mode-toggle {
        margin-bottom: 10px;
    }

    .login-shell-phone .login-secret-row {
        grid-template-columns: 1fr;
    }

    .login-shell-phone .login-submit-button {
        height: 52px;
        border-radius: 16px;
    }

    .login-shell-phone .login-role-note {
        margin-top: 12px;
        padding: 10px 11px;
        font-size: 11px;
    }

    .login-shell-tablet {
        min-height: 100dvh;
        grid-template-columns: minmax(0, .92fr) minmax(380px, 1fr);
        overflow: auto;
    }

    .login-shell-tablet .login-brand-panel {
        padding: 52px 42px;
    }

    .login-shell-tablet .login-hero h1 {
        font-size: 46px;
        line-height: 50px;
        max-width: 360px;
    }

    .login-shell-tablet .login-hero p {
        max-width: 260px;
        font-size: 15px;
        line-height: 24px;
    }

    .login-shell-tablet .login-form-panel {
        padding: 30px 28px;
    }

    .login-shell-tablet .login-card {
        width: min(100%, 430px);
        padding: 28px 26px 24px;
        border-radius: 28px;
    }

    .login-shell-tablet .login-card h2 {
        font-size: 34px;
        line-height: 36px;
    }

    .login-shell-tablet .login-submit-button {
        height: 50px;
    }

    .login-shell-tablet .login-role-note {
        margin-top: 10px;
        padding: 10px 12px;
    }

    .login-mode-toggle {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 6px;
        margin-bottom: 12px;
        padding: 4px;
        border-radius: 18px;
        background: #eef2f7;
    }

    .login-mode-toggle button {
        border: 0;
        border-radius: 12px;
        padding: 11px;
        background: transparent;
        color: #475569;
        font-weight: 900;
        cursor: pointer;
    }

    .login-mode-toggle button.active {
        background: #fff;
        color: #14532d;
        box-shadow: 0 8px 20px rgba(15,23,42,.08);
    }

    .login-secret-row {
        display: grid;
        grid-template-columns: minmax(0, 1fr) auto;
        gap: 10px;
        align-items: end;
    }

    .login-submit-row {
        margin-top: 4px;
    }

    .login-submit-button {
        height: 54px;
        border-radius: 18px;
        font-size: 15px;
        font-weight: 900;
        letter-spacing: .02em;
        background: linear-gradient(135deg, #0f172a 0%, #14532d 42%, #0f766e 100%);
        box-shadow: 0 20px 30px rgba(15,23,42,.18);
    }

    .login-inline-loader {
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 10px;
        min-height: 24px;
        margin-top: 10px;
        color: #64748b;
        font-size: 12px;
        font-weight: 800;
    }

    .login-inline-loader.is-idle {
        opacity: 0;
    }

    @media (max-width: 900px) {
        .login-shell {
            grid-template-columns: 1fr;
            background:
                radial-gradient(circle at 18% 10%, rgba(20, 184, 166, .18), transparent 22%),
                linear-gradient(180deg, #071019 0%, #0d1c2e 32%, #f3f7f5 32%, #eef4f1 100%);
        }

        .login-brand-panel {
            min-height: 256px;
            padding: 48px 20px 42px;
            justify-content: center;
            align-items: center;
        }

        .login-brand-panel::before {
            display: none;
        }

        .login-brand-panel::after {
            width: 280px;
            height: 280px;
            right: -120px;
            bottom: -140px;
        }

        .login-logo {
            margin-bottom: 0;
        }

        .login-brand-content {
            display: flex;
            width: 100%;
            justify-content: center;
        }

        .login-brand-story,
        .login-artwork-stage {
            display: none;
        }

        .login-logo-brand {
            width: min(310px, 78vw);
            height: 92px;
            object-position: center;
        }

        .login-hero h1 {
            font-size: 28px;
            line-height: 32px;
            max-width: 220px;
        }

        .login-hero p {
            display: none;
        }

        .login-hero-accent {
            margin-bottom: 14px;
            padding: 8px 12px;
            font-size: 10px;
        }

        .login-brand-mark {
            display: inline-flex;
        }

        .login-brand-rail {
            display: none;
        }

        .login-form-panel {
            align-items: flex-start;
            padding: 0 14px 18px;
            margin-top: -42px;
        }

        .login-card {
            width: 100%;
            padding: 24px 18px 20px;
            border-radius: 24px;
            box-shadow: 0 22px 44px rgba(15,23,42,.14);
        }

        .login-card-topbar {
            display: none;
        }

        .login-card-topbar {
            margin-bottom: 10px;
        }

        .login-card h2 {
            font-size: 28px;
            line-height: 30px;
        }

        .login-card p {
            margin: 8px 0 14px;
            font-size: 13px;
            line-height: 20px;
            max-width: 240px;
        }

        .login-mobile-badge-row {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 10px;
            margin-bottom: 12px;
        }

        .login-mobile-badge-row .login-card-badge {
            padding: 7px 11px;
            font-size: 10px;
        }

        .login-mobile-badge-row .mud-chip {
            font-size: 11px;
        }

        .login-mode-toggle {
            margin-bottom: 10px;
        }

        .login-submit-button {
            height: 52px;
            border-radius: 16px;
        }

        .login-role-note {
            margin-top: 12px;
            padding: 11px 12px;
            font-size: 11px;
        }

        .login-secret-row {
            grid-template-columns: 1fr;
        }

        .login-shell-tablet {
            min-height: 100dvh;
            grid-template-columns: 1fr;
            grid-template-rows: auto minmax(0, 1fr);
            background:
                radial-gradient(circle at 90% 0%, rgba(20, 184, 166, .22), transparent 28%),
                linear-gradient(180deg, #071019 0%, #0b3a31 22%, #eef4f1 22%, #eef4f1 100%);
            overflow-y: auto;
        }

        .login-shell-tablet .login-brand-panel {
            min-height: 180px;
            padding: 34px 28px 56px;
            justify-content: center;
            background:
                radial-gradient(circle at 12% 0%, rgba(56,189,248,.18), transparent 18%),
                linear-gradient(135deg, #071019 0%, #0b1b2c 44%, #0b3a31 100%);
        }

        .login-shell-tablet .login-logo {
            margin-bottom: 0;
            font-size: 12px;
        }

        .login-shell-tablet .login-logo .material-icons {
            width: 36px;
            height: 36px;
            border-radius: 14px;
        }

        .login-shell-tablet .login-logo-brand {
            width: min(340px, 70vw);
            height: 96px;
        }

        .login-shell-tablet .login-hero-accent {
            margin-bottom: 6px;
            padding: 6px 10px;
            font-size: 9px;
        }

        .login-shell-tablet .login-hero h1 {
            font-size: 24px;
            line-height: 27px;
            max-width: 360px;
            letter-spacing: 0;
        }

        .login-shell-tablet .login-brand-mark,
        .login-shell-tablet .login-brand-rail,
        .login-shell-tablet .login-hero p {
            display: none;
        }

        .login-shell-tablet .login-form-panel {
            padding: 0 18px 16px;
            margin-top: -44px;
            align-items: flex-start;
            justify-content: center;
        }

        .login-shell-tablet .login-card {
            width: min(100%, 620px);
            margin-inline: auto;
            padding: 18px 22px 16px;
            border-radius: 24px;
            box-shadow:
                0 24px 54px rgba(15, 23, 42, .16),
                0 0 0 1px rgba(255, 255, 255, .62) inset;
        }

        .login-shell-tablet .login-card h2 {
            font-size: 28px;
            line-height: 30px;
        }

        .login-shell-tablet .login-card p {
            margin-bottom: 12px;
        }

        .login-shell-tablet .login-mode-toggle {
            max-width: 420px;
            margin-bottom: 8px;
        }

        .login-shell-tablet .login-mode-toggle button {
            padding: 9px;
        }

        .login-shell-tablet .mud-input-control {
            max-width: 520px;
        }

        .login-shell-tablet .login-submit-button {
            max-width: 520px;
            height: 48px;
        }

        .login-shell-tablet .login-role-note {
            max-width: 520px;
            margin-top: 10px;
            padding: 10px 12px;
        }
    }

    @media (min-width: 901px) and (max-width: 1220px) {
        .login-shell {
            grid-template-columns: minmax(0, .9fr) minmax(380px, 1fr);
        }

        .login-brand-panel {
            padding: 34px 38px 26px;
        }

        .login-logo-brand {
            width: 230px;
            height: 62px;
        }

        .login-brand-story {
            margin-top: 6px;
        }

        .login-brand-capabilities {
            margin-top: 8px;
        }

        .login-artwork-stage {
            height: min(40vh, 350px);
        }

        .login-hero h1 {
            font-size: 46px;
            line-height: 50px;
            max-width: 360px;
        }

        .login-hero p {
            max-width: 260px;
            font-size: 15px;
            line-height: 24px;
        }

        .login-form-panel {
            padding: 30px 28px;
        }

        .login-card {
            width: min(100%, 430px);
            padding: 28px 26px 24px;
            border-radius: 28px;
        }

        .login-card h2 {
            font-size: 34px;
            line-height: 36px;
        }
    }

    @media (min-width: 901px) and (max-width: 1220px) and (max-height: 760px) {
        .login-shell-tablet {
            grid-template-columns: minmax(260px, .72fr) minmax(440px, 1fr);
        }

        .login-shell-tablet .login-brand-panel {
            padding: 26px 30px;
        }

        .login-shell-tablet .login-logo {
            margin-bottom: 0;
            font-size: 12px;
        }

        .login-shell-tablet .login-hero h1 {
            font-size: 34px;
            line-height: 38px;
            max-width: 300px;
            letter-spacing: 0;
        }

        .login-shell-tablet .login-hero p,
        .login-shell-tablet .login-brand-rail {
            display: none;
        }

        .login-shell-tablet .login-brand-mark {
            display: inline-flex;
            width: 78px;
            height: 78px;
            border-radius: 24px;
            margin-top: 14px;
        }

        .login-shell-tablet .login-brand-mark::before {
            width: 38px;
            height: 38px;
            border-radius: 14px;
        }

        .login-shell-tablet .login-form-panel {
            padding: 14px 18px;
        }

        .login-shell-tablet .login-card {
            width: min(100%, 560px);
            padding: 20px 24px 16px;
            border-radius: 24px;
        }

        .login-shell-tablet .login-card h2 {
            font-size: 30px;
            line-height: 32px;
        }

        .login-shell-tablet .login-card p {
            margin-bottom: 12px;
        }

        .login-shell-tablet .login-mode-toggle {
            margin-bottom: 8px;
        }

        .login-shell-tablet .login-submit-button {
            height: 48px;
        }

        .login-shell-tablet .login-inline-loader {
            min-height: 18px;
            margin-top: 6px;
        }
    }

    @media (min-width: 901px) and (max-height: 760px) {
        .login-brand-panel {
            padding-top: 22px;
            padding-bottom: 18px;
        }

        .login-logo-brand {
            width: 210px;
            height: 54px;
        }

        .login-brand-capabilities {
            margin-top: 6px;
        }

        .login-brand-capabilities span {
            padding: 5px 8px;
            font-size: 9px;
        }

        .login-artwork-stage {
            height: min(38vh, 300px);
        }
    }

    @media (prefers-reduced-motion: reduce) {
        .login-artwork-cafe {
            animation: none;
            opacity: 1;
            transform: none;
        }

        .login-artwork-retail {
            display: none;
            animation: none;
        }
    }

    @media (max-width: 900px) and (orientation: landscape) and (min-width: 560px) {
        .login-shell-phone,
        .login-shell-tablet {
            min-height: 100dvh;
            grid-template-columns: 1fr;
            grid-template-rows: auto minmax(0, 1fr);
            background:
                radial-gradient(circle at 92% 0%, rgba(20, 184, 166, .22), transparent 28%),
                linear-gradient(180deg, #071019 0%, #0b3a31 24%, #eef4f1 24%, #eef4f1 100%);
            overflow-y: auto;
        }

        .login-shell-phone .login-brand-panel,
        .login-shell-tablet .login-brand-panel {
            min-height: 160px;
            padding: 18px 24px 38px;
            justify-content: center;
            background:
                radial-gradient(circle at 14% 0%, rgba(56,189,248,.16), transparent 18%),
                linear-gradient(135deg, #071019 0%, #0b1b2c 42%, #0b3a31 100%);
        }

        .login-shell-phone .login-logo,
        .login-shell-tablet .login-logo {
            margin-bottom: 0;
            font-size: 12px;
        }

        .login-shell-phone .login-logo .material-icons,
        .login-shell-tablet .login-logo .material-icons {
            width: 34px;
            height: 34px;
            border-radius: 13px;
        }

        .login-shell-phone .login-logo-brand,
        .login-shell-tablet .login-logo-brand {
            width: min(380px, 84vw);
            height: 108px;
        }

        .login-shell-tablet .login-logo-brand {
            width: min(420px, 70vw);
            height: 118px;
        }

        .login-shell-phone .login-hero-accent,
        .login-shell-tablet .login-hero-accent {
            margin-bottom: 6px;
            padding: 6px 10px;
            font-size: 9px;
        }

        .login-shell-phone .login-hero h1,
        .login-shell-tablet .login-hero h1 {
            font-size: 24px;
            line-height: 27px;
            max-width: 340px;
            letter-spacing: 0;
        }

        .login-shell-phone .login-brand-mark,
        .login-shell-phone .login-brand-rail,
        .login-shell-phone .login-hero p,
        .login-shell-tablet .login-brand-mark,
        .login-shell-tablet .login-brand-rail,
        .login-shell-tablet .login-hero p {
            display: none;
        }

        .login-shell-phone .login-form-panel,
        .login-shell-tablet .login-form-panel {
            padding: 0 18px 16px;
            margin-top: -28px;
            align-items: flex-start;
            justify-content: center;
        }

        .login-shell-phone .login-card,
        .login-shell-tablet .login-card {
            width: min(100%, 560px);
            margin-inline: auto;
            padding: 16px 20px 14px;
            border-radius: 22px;
            box-shadow:
                0 22px 48px rgba(15, 23, 42, .16),
                0 0 0 1px rgba(255, 255, 255, .62) inset;
        }

        .login-shell-phone .login-mobile-badge-row,
        .login-shell-tablet .login-mobile-badge-row {
            margin-bottom: 8px;
        }

        .login-shell-phone .login-card h2,
        .login-shell-tablet .login-card h2 {
            font-size: 27px;
            line-height: 29px;
        }

        .login-shell-phone .login-card p,
        .login-shell-tablet .login-card p {
            margin: 6px 0 10px;
            max-width: 100%;
        }

        .login-shell-phone .login-mode-toggle,
        .login-shell-tablet .login-mode-toggle {
            max-width: 390px;
            margin-bottom: 8px;
        }

        .login-shell-phone .login-mode-toggle button,
        .login-shell-tablet .login-mode-toggle button {
            padding: 8px;
        }

        .login-shell-phone .mud-input-control,
        .login-shell-tablet .mud-input-control {
            max-width: 470px;
        }

        .login-shell-phone .login-submit-button,
        .login-shell-tablet .login-submit-button {
            max-width: 470px;
            height: 46px;
            border-radius: 15px;
        }

        .login-shell-phone .login-role-note,
        .login-shell-tablet .login-role-note {
            max-width: 470px;
            margin-top: 8px;
            padding: 9px 11px;
            font-size: 10px;
        }
    }

    @media (max-width: 900px) {
        .login-shell-phone .login-brand-panel {
            min-height: clamp(176px, 31dvh, 270px);
            padding: clamp(18px, 5dvh, 48px) 20px clamp(34px, 6dvh, 56px);
        }

        .login-shell-phone .login-logo-brand {
            width: clamp(320px, 84vw, 430px);
            height: auto;
            max-height: 118px;
        }

        .login-shell-tablet .login-brand-panel {
            min-height: clamp(210px, 28dvh, 320px);
            padding: clamp(30px, 5dvh, 58px) 28px clamp(48px, 6dvh, 72px);
        }

        .login-shell-tablet .login-logo-brand {
            width: clamp(420px, 58vw, 580px);
            height: auto;
            max-height: 140px;
        }
    }

    @media (max-width: 380px) {
        .login-shell-phone .login-logo-brand {
            width: min(342px, 88vw);
            max-height: 98px;
        }
    }

    @media (max-width: 900px) and (orientation: landscape) {
        .login-shell-phone .login-brand-panel,
        .login-shell-tablet .login-brand-panel {
            min-height: 148px;
            padding: 14px 20px 34px;
        }

        .login-shell-phone .login-logo-brand {
            width: clamp(300px, 42vw, 390px);
            max-height: 92px;
        }

        .login-shell-tablet .login-logo-brand {
            width: clamp(360px, 42vw, 500px);
            max-height: 110px;
        }
    }

    .login-hub-card {
        position: relative;
        z-index: 1;
        margin: 0 0 16px;
        padding: 12px 13px;
        border: 1px solid #d8e6e1;
        border-radius: 18px;
        background: linear-gradient(135deg, #f8fcfa 0%, #f0f9f6 100%);
        box-shadow: 0 10px 28px rgba(15, 118, 110, .07);
    }

    .login-hub-card.is-connected {
        border-color: #a7e3cd;
        background: linear-gradient(135deg, #effcf6 0%, #e9faf5 100%);
    }

    .login-hub-card.is-found {
        border-color: #bae6fd;
        background: linear-gradient(135deg, #f0f9ff 0%, #f5fbff 100%);
    }

    .login-hub-card.is-cloud {
        border-color: #dbe4ee;
        background: linear-gradient(135deg, #f8fafc 0%, #f1f5f9 100%);
    }

    .login-hub-row {
        display: grid;
        grid-template-columns: 38px minmax(0, 1fr) auto;
        align-items: center;
        gap: 10px;
    }

    .login-hub-icon {
        width: 38px;
        height: 38px;
        display: grid;
        place-items: center;
        border-radius: 13px;
        color: #0f766e;
        background: rgba(255,255,255,.9);
        box-shadow: 0 6px 16px rgba(15, 118, 110, .10);
    }

    .login-hub-icon .mud-icon-root {
        font-size: 21px;
    }

    .login-hub-copy {
        min-width: 0;
        display: grid;
        gap: 2px;
    }

    .login-hub-copy strong {
        color: #0f2f2b;
        font-size: 12.5px;
        line-height: 1.25;
        font-weight: 900;
    }

    .login-hub-copy span {
        overflow: hidden;
        color: #64748b;
        font-size: 10.5px;
        line-height: 1.35;
        font-weight: 700;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .login-hub-action {
        min-width: 76px;
        min-height: 34px;
        padding: 0 11px;
        border: 1px solid #a7d9ca;
        border-radius: 999px;
        background: rgba(255,255,255,.82);
        color: #0f766e;
        font: inherit;
        font-size: 10.5px;
        font-weight: 900;
        cursor: pointer;
    }

    .login-hub-action:disabled {
        cursor: wait;
        opacity: .68;
    }

    .login-hub-select {
        width: 100%;
        margin-top: 9px;
        padding: 8px 10px;
        border: 1px solid #cbdde4;
        border-radius: 12px;
        outline: none;
        background: rgba(255,255,255,.92);
        color: #17324d;
        font-size: 11px;
        font-weight: 800;
    }

    .login-hub-select:focus {
        border-color: #0f766e;
        box-shadow: 0 0 0 3px rgba(15,118,110,.10);
    }

    .login-hub-facts {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 5px 9px;
        margin-top: 9px;
        padding-top: 9px;
        border-top: 1px solid rgba(15,118,110,.12);
        color: #52647a;
        font-size: 9.5px;
        font-weight: 700;
    }

    .login-hub-facts span {
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .login-hub-facts b {
        margin-right: 3px;
        color: #0f766e;
        font-weight: 900;
    }
</style>


""";

    /// <summary>
    /// Uses fixed literal sequence numbers 0 to 13 because Blazor diffs frames by sequence
    /// position, and computed or reordered numbers would break incremental updates. The output
    /// order is title, head tags, the style block, then the shell div holding the brand panel and
    /// form panel. The card body is delegated to BuildLoginCard through a separate fragment, so its
    /// numbering starts again at zero.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle sets the browser tab title for as long as this page is rendered.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Sign in | GaldaNo")));
        builder.CloseComponent();

        builder.OpenComponent<HeadContent>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(0, HeadMarkup)));
        builder.CloseComponent();

        // Emitted ahead of the shell div, so the rules are already in the DOM when the shell
        // elements they style are added.
        builder.AddMarkupContent(4, LoginStyles);

        builder.OpenElement(5, "div");
        // LoginShellClass is evaluated on every render, so a change in the profile flags is picked
        // up on the next render.
        builder.AddAttribute(6, "class", LoginShellClass);
        builder.AddMarkupContent(7, BrandPanelMarkup);

        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "class", "login-form-panel");
        builder.OpenComponent<MudPaper>(10);
        builder.AddComponentParameter(11, "Class", "login-card");
        // Elevation zero removes MudPaper's own shadow, so the card's appearance comes entirely
        // from the .login-card rules.
        builder.AddComponentParameter(12, "Elevation", 0);
        // A method group cast to RenderFragment, so BuildLoginCard receives its own builder scope
        // when MudPaper renders its child content.
        builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildLoginCard);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds two copies of the badge row: a topbar for wide layouts and a mobile row with shorter
    /// chip text. CSS hides one of them by width or shell class. Next come the heading, the
    /// optional hub card and then either the session loader or the form.
    /// </summary>
    private void BuildLoginCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-card-topbar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "login-card-badge");
        builder.OpenComponent<MudIcon>(4);
        builder.AddComponentParameter(5, "Icon", SecureBadgeIcon);
        builder.AddComponentParameter(6, "Size", Size.Small);
        builder.CloseComponent();
        builder.AddContent(7, "Secure sign-in");
        builder.CloseElement();
        builder.OpenComponent<MudChip<string>>(8);
        builder.AddComponentParameter(9, "Size", Size.Small);
        builder.AddComponentParameter(10, "Color", Color.Success);
        builder.AddComponentParameter(11, "Variant", Variant.Outlined);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, "Live session")));
        builder.CloseComponent();
        builder.CloseElement();

        // Narrow-layout copy of the badge row, revealed by the phone shell and max-width 900 rules
        // while the topbar is hidden.
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "login-mobile-badge-row");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "login-card-badge");
        builder.OpenComponent<MudIcon>(17);
        builder.AddComponentParameter(18, "Icon", SecureBadgeIcon);
        builder.AddComponentParameter(19, "Size", Size.Small);
        builder.CloseComponent();
        builder.AddContent(20, "Secure sign-in");
        builder.CloseElement();
        builder.OpenComponent<MudChip<string>>(21);
        builder.AddComponentParameter(22, "Size", Size.Small);
        builder.AddComponentParameter(23, "Color", Color.Success);
        builder.AddComponentParameter(24, "Variant", Variant.Outlined);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, "Live")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(26, "<h2>Sign in</h2>");
        builder.AddMarkupContent(27, "<p class=\"login-form-copy\">Continue into your outlet workspace.</p>");

        // The hub card is built before the session check branch, so hub status stays visible while
        // the session is still being restored.
        if (ShowOutletHubSignInStatus)
        {
            // Writes into this same builder, which is why BuildHubCard numbers its frames from 100
            // upward: those numbers cannot collide with the 0 to 37 used in this method.
            BuildHubCard(builder);
        }

        // While the session check is pending, only the loader is emitted and the method returns
        // early, so no credential fields exist before the redirect decision is made.
        if (_isCheckingSession)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "login-inline-loader");
            builder.OpenComponent<MudProgressCircular>(30);
            builder.AddComponentParameter(31, "Size", Size.Small);
            builder.AddComponentParameter(32, "Indeterminate", true);
            builder.AddComponentParameter(33, "Color", Color.Primary);
            builder.CloseComponent();
            builder.AddMarkupContent(34, "<span>Restoring session...</span>");
            builder.CloseElement();
            return;
        }

        // The form goes inside a MudStack with spacing 2. BuildLoginForm runs as the stack's child
        // fragment, so its sequence numbers restart at zero.
        builder.OpenComponent<MudStack>(35);
        builder.AddComponentParameter(36, "Spacing", 2);
        builder.AddAttribute(37, "ChildContent", (RenderFragment)BuildLoginForm);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out one row with the icon or spinner, the title and detail text and the Find again
    /// button. Below it come a hub select when any hubs were discovered and a facts grid when the
    /// selection resolves to a listed hub. Every value shown comes from the hub fields and computed
    /// properties, so each re-render reflects the latest discovery or selection.
    /// </summary>
    private void BuildHubCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "login-hub-card " + HubCardClass);
        // A polite live region, so assistive technology announces the new title and detail once a
        // search or selection finishes and the card re-renders.
        builder.AddAttribute(102, "aria-live", "polite");

        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "login-hub-row");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "login-hub-icon");
        if (_hubDiscoveryBusy)
        {
            builder.OpenComponent<MudProgressCircular>(107);
            builder.AddComponentParameter(108, "Size", Size.Small);
            builder.AddComponentParameter(109, "Indeterminate", true);
            builder.AddComponentParameter(110, "Color", Color.Primary);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudIcon>(111);
            builder.AddComponentParameter(112, "Icon", HubStatusIcon);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "login-hub-copy");
        builder.OpenElement(115, "strong");
        builder.AddContent(116, HubStatusTitle);
        builder.CloseElement();
        builder.OpenElement(117, "span");
        // The detail span is truncated with an ellipsis by CSS, so the same text is repeated in
        // the title attribute to make the full value readable on hover.
        builder.AddAttribute(118, "title", HubStatusDetail);
        builder.AddContent(119, HubStatusDetail);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(120, "button");
        builder.AddAttribute(121, "type", "button");
        builder.AddAttribute(122, "class", "login-hub-action");
        // Disabled while searching. RefreshLoginHubsAsync also returns early when busy, which
        // covers a click that lands before the disabled state renders.
        builder.AddAttribute(123, "disabled", _hubDiscoveryBusy);
        // Creating the callback with this as the receiver makes Blazor re-render the component
        // after the handler's task completes.
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshLoginHubsAsync));
        builder.AddContent(125, _hubDiscoveryBusy ? "Searching" : "Find again");
        builder.CloseElement();
        builder.CloseElement();

        // The select appears only when at least one hub was discovered; with an empty list, the
        // card shows just the status row.
        if (_discoveredHubs.Count > 0)
        {
            builder.OpenElement(126, "select");
            builder.AddAttribute(127, "class", "login-hub-select");
            builder.AddAttribute(128, "aria-label", "Choose the Outlet Hub for this sign-in");
            // The value is bound one way. Changes flow through SelectLoginHubAsync, which updates
            // _selectedHubId only when the chosen id matches a discovered hub.
            builder.AddAttribute(129, "value", _selectedHubId);
            builder.AddAttribute(130, "disabled", _hubSelectionBusy);
            builder.AddAttribute(131, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectLoginHubAsync));
            // Each option reuses sequence numbers 132 to 134 on every pass through the loop, and
            // Blazor matches the repeated frames by their position in the list.
            foreach (var hub in _discoveredHubs)
            {
                builder.OpenElement(132, "option");
                builder.AddAttribute(133, "value", hub.HubId);
                builder.AddContent(134, GetDiscoveredHubLabel(hub));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The facts grid depends on SelectedDiscoveredHub resolving. A selection missing from the
        // current list shows no facts, even though the detail line falls back to the first hub.
        var selected = SelectedDiscoveredHub;
        if (selected is not null)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "login-hub-facts");

            builder.OpenElement(137, "span");
            builder.AddMarkupContent(138, "<b>ID</b> ");
            // Only the last twelve characters of the id are shown, and "Pending" replaces a blank
            // id; see ShortHubId.
            builder.AddContent(139, ShortHubId(selected.HubId));
            builder.CloseElement();

            builder.OpenElement(140, "span");
            builder.AddMarkupContent(141, "<b>Version</b> ");
            builder.AddContent(142, DisplayValue(selected.AppVersion, "Local"));
            builder.CloseElement();

            builder.OpenElement(143, "span");
            builder.AddMarkupContent(144, "<b>Outlet</b> ");
            builder.AddContent(145, DisplayValue(selected.OutletName, "Awaiting pairing"));
            builder.CloseElement();

            builder.OpenElement(146, "span");
            builder.AddMarkupContent(147, "<b>LAN</b> ");
            builder.AddContent(148, DisplayValue(selected.LocalApiBaseUrl, "Not available"));
            builder.CloseElement();

            builder.OpenElement(149, "span");
            builder.AddMarkupContent(150, "<b>Devices</b> ");
            // The device counts are added as separate frames, producing text such as "3/5 online"
            // from OnlineDevices 3 and RegisteredDevices 5.
            builder.AddContent(151, selected.OnlineDevices);
            builder.AddContent(152, "/");
            builder.AddContent(153, selected.RegisteredDevices);
            builder.AddContent(154, " online");
            builder.CloseElement();

            builder.OpenElement(155, "span");
            builder.AddMarkupContent(156, "<b>Users</b> ");
            builder.AddContent(157, selected.ConnectedUsers);
            builder.AddContent(158, " connected");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits the mode toggle, the username field, the secret row (with a dial pad button in PIN
    /// mode), the submit button and the inline loader, in that order. Every field writes into
    /// _model through its ValueChanged callback, and LoginAsync reads the model from there.
    /// </summary>
    private void BuildLoginForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-mode-toggle");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        // The "active" class marks the current mode's button and picks up the white pill style
        // from .login-mode-toggle button.active.
        builder.AddAttribute(4, "class", !_isPinLogin ? "active" : string.Empty);
        // Each toggle button passes its fixed mode to SetLoginMode, which also clears the secret
        // field.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLoginMode(false)));
        builder.AddContent(6, "Password");
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", _isPinLogin ? "active" : string.Empty);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLoginMode(true)));
        builder.AddContent(11, "Quick PIN");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<MudTextField<string>>(12);
        builder.AddComponentParameter(13, "Label", "Username / phone / email");
        builder.AddComponentParameter(14, "Variant", Variant.Outlined);
        builder.AddComponentParameter(15, "Margin", Margin.Dense);
        builder.AddComponentParameter(16, "Adornment", Adornment.Start);
        builder.AddComponentParameter(17, "AdornmentIcon", UserFieldIcon);
        builder.AddComponentParameter(18, "AutoFocus", true);
        // The Value and ValueChanged pair forms a two-way binding: each edit stores the new text
        // on _model, and the next render feeds it back as Value.
        builder.AddComponentParameter(19, "Value", _model.UserName);
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.UserName = value));
        builder.CloseComponent();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "login-secret-row");
        builder.OpenComponent<MudTextField<string>>(23);
        // The same component is relabeled rather than swapped between modes. The input type stays
        // Password in both modes, so a PIN is masked just like a password.
        builder.AddComponentParameter(24, "Label", _isPinLogin ? "PIN number" : "Password");
        builder.AddComponentParameter(25, "InputType", InputType.Password);
        builder.AddComponentParameter(26, "Variant", Variant.Outlined);
        builder.AddComponentParameter(27, "Margin", Margin.Dense);
        // The eight-character cap in PIN mode matches the Take(8) in NormalizePin; passwords get a
        // longer 120-character cap.
        builder.AddComponentParameter(28, "MaxLength", _isPinLogin ? 8 : 120);
        builder.AddComponentParameter(29, "Adornment", Adornment.Start);
        builder.AddComponentParameter(30, "AdornmentIcon", SecretFieldIcon);
        // Only the secret field listens for keys, so pressing Enter there submits through
        // HandleKeyDown, while Enter in the username field does nothing.
        builder.AddComponentParameter(31, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddComponentParameter(32, "Value", _model.Password);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Password = value));
        builder.CloseComponent();

        // The dial pad button appears only in PIN mode and shares the secret row's grid, which
        // becomes a single column on narrow layouts.
        if (_isPinLogin)
        {
            builder.OpenComponent<MudButton>(34);
            builder.AddComponentParameter(35, "Variant", Variant.Outlined);
            builder.AddComponentParameter(36, "Color", Color.Primary);
            builder.AddComponentParameter(37, "StartIcon", DialPadIcon);
            builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPinDialPadAsync));
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(button => button.AddContent(0, "PIN")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, "Variant", Variant.Filled);
        builder.AddComponentParameter(42, "Color", Color.Primary);
        builder.AddComponentParameter(43, "Size", Size.Large);
        builder.AddComponentParameter(44, "FullWidth", true);
        builder.AddComponentParameter(45, "Class", "login-submit-button");
        // Disabled while a login is in flight, matching the _isBusy guard at the top of
        // LoginAsync.
        builder.AddComponentParameter(46, "Disabled", _isBusy);
        builder.AddComponentParameter(47, "StartIcon", SignInIcon);
        builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginAsync));
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenElement(0, "span");
            button.AddContent(1, _isPinLogin ? "Quick Sign In" : "Sign In");
            button.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(50, "div");
        // The loader div is rendered even when idle and only faded out by the is-idle class, so
        // its reserved height keeps the card from jumping when a login starts.
        builder.AddAttribute(51, "class", "login-inline-loader " + (_isBusy ? string.Empty : "is-idle"));
        if (_isBusy)
        {
            builder.OpenComponent<MudProgressCircular>(52);
            builder.AddComponentParameter(53, "Size", Size.Small);
            builder.AddComponentParameter(54, "Indeterminate", true);
            builder.AddComponentParameter(55, "Color", Color.Primary);
            builder.CloseComponent();
            builder.AddMarkupContent(56, "<span>Signing you in...</span>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs synchronously before the first render and removes snackbars left over from the previous
    /// page, so they do not show over the sign-in card.
    /// </summary>
    protected override void OnInitialized()
    {
        Snackbar.Clear();
    }

    /// <summary>
    /// Awaits the auth service's current-user call and discards its result, then reads the
    /// authentication state. An authenticated visitor is sent on to the post-login URL and the form
    /// is never shown; otherwise the session flag is cleared, which swaps the loader for the form.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _ = await AuthService.GetCurrentUserAsync();

        var auth = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var isAuthenticated = auth.User.Identity?.IsAuthenticated == true;
        if (isAuthenticated)
        {
            // replace: true swaps the login entry in browser history for the destination, so Back
            // does not return to the sign-in page.
            Navigation.NavigateTo(GetPostLoginUrl(), forceLoad: false, replace: true);
            return;
        }

        // Reached only for an unauthenticated visitor. If either awaited call above throws, the
        // flag stays true and the loader remains in place.
        _isCheckingSession = false;
    }

    /// <summary>
    /// The first render happens as soon as OnInitializedAsync first awaits, so hub discovery can
    /// run alongside the session check. It is limited to the first render and to shells where the
    /// hub card is shown.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && ShowOutletHubSignInStatus)
        {
            await RefreshLoginHubsAsync();
        }
    }

    /// <summary>
    /// Refreshes connectivity, reads the connected hub's status and then lists the discovered hubs,
    /// in that order. It then picks a selection, and when there is no connected status and exactly
    /// one hub, connects to that hub automatically. A failure anywhere resets all three hub fields
    /// to the "nothing found" state, and the busy flag is cleared either way.
    /// </summary>
    private async Task RefreshLoginHubsAsync()
    {
        if (_hubDiscoveryBusy)
        {
            return;
        }

        _hubDiscoveryBusy = true;
        // Re-renders through InvokeAsync before the first network call, so the spinner and the
        // disabled button appear while the search is running.
        await InvokeAsync(StateHasChanged);

        try
        {
            await OutletConnectivity.RefreshAsync();
            _loginHubStatus = await OutletConnectivity.GetHubStatusAsync();

            _discoveredHubs = await OutletConnectivity.DiscoverHubsAsync();

            // Picks the selection in this order: the connected hub's id if it appears in the list,
            // otherwise the previous selection if still listed, otherwise the first hub or empty.
            // For example, with the list [A, B], a previous choice of B and status for A, the
            // result is A; with no status, B is kept.
            var preferredHubId = _loginHubStatus?.HubId;
            if (!string.IsNullOrWhiteSpace(preferredHubId)
                && _discoveredHubs.Any(hub => string.Equals(hub.HubId, preferredHubId, StringComparison.OrdinalIgnoreCase)))
            {
                _selectedHubId = preferredHubId;
            }
            else if (!_discoveredHubs.Any(hub => string.Equals(hub.HubId, _selectedHubId, StringComparison.OrdinalIgnoreCase)))
            {
                _selectedHubId = _discoveredHubs.FirstOrDefault()?.HubId ?? string.Empty;
            }

            // A single discovered hub with no connected status is connected to directly. With two
            // or more hubs, nothing is connected until the user picks one from the select.
            if (_loginHubStatus is null && _discoveredHubs.Count == 1)
            {
                _loginHubStatus = await OutletConnectivity.SelectHubAsync(_discoveredHubs[0].LocalApiBaseUrl);
            }
        }
        catch
        {
            // Any exception from the three calls or the auto-select leaves no status, an empty
            // list and no selection. The card then shows the "not found" detail, and the exception
            // is not surfaced.
            _loginHubStatus = null;
            _discoveredHubs = Array.Empty<OutletHubDiscoveryDto>();
            _selectedHubId = string.Empty;
        }
        finally
        {
            // Runs on both success and failure, so the Find again button is re-enabled and the
            // final state is rendered.
            _hubDiscoveryBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Produces option text such as "Unpaired outlet - Front Hub (last twelve id characters)", with
    /// the placeholder used when the outlet name is blank.
    /// </summary>
    private static string GetDiscoveredHubLabel(OutletHubDiscoveryDto hub)
    {
        var outletName = string.IsNullOrWhiteSpace(hub.OutletName) ? "Unpaired outlet" : hub.OutletName;
        return $"{outletName} - {hub.HubName} ({ShortHubId(hub.HubId)})";
    }

    /// <summary>
    /// Ignores a value that matches no discovered hub. Otherwise it records the selection first, so
    /// the facts grid switches at once, then connects to the hub through its local API address. A
    /// null status clears the connected state and warns the user. There is no catch here, so an
    /// exception propagates after the finally block has re-enabled the select.
    /// </summary>
    private async Task SelectLoginHubAsync(ChangeEventArgs args)
    {
        // A null event value becomes an empty string, which matches no hub and returns early.
        var hubId = args.Value?.ToString() ?? string.Empty;
        var selected = _discoveredHubs.FirstOrDefault(item =>
            string.Equals(item.HubId, hubId, StringComparison.OrdinalIgnoreCase));

        if (selected is null)
        {
            return;
        }

        _selectedHubId = selected.HubId;
        _hubSelectionBusy = true;

        try
        {
            _loginHubStatus = await OutletConnectivity.SelectHubAsync(selected.LocalApiBaseUrl);
            if (_loginHubStatus is null)
            {
                Snackbar.Add("That Outlet Hub stopped responding. Check the Hub PC and try again.", Severity.Warning);
            }
        }
        finally
        {
            _hubSelectionBusy = false;
        }
    }

    /// <summary>
    /// Returns "Pending" for a blank id, ids of twelve characters or fewer unchanged, and the last
    /// twelve characters otherwise, through the ^12 range. A 36-character id therefore shows only
    /// its final twelve characters.
    /// </summary>
    private static string ShortHubId(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "Pending";
        }

        return value.Length <= 12 ? value : value[^12..];
    }

    /// <summary>
    /// Shows the fallback text for null, empty or whitespace-only values and the value itself for
    /// anything else.
    /// </summary>
    private static string DisplayValue(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value;

    /// <summary>
    /// Switching mode clears the secret, so a typed password is never submitted as a PIN or the
    /// other way round. The username is kept.
    /// </summary>
    private void SetLoginMode(bool pinLogin)
    {
        _isPinLogin = pinLogin;
        _model.Password = string.Empty;
    }

    /// <summary>
    /// Returns early if a login is already running. In PIN mode it normalizes the PIN and rejects
    /// it if shorter than four digits, then shows the busy state and awaits both the auth call and
    /// a 1200 ms delay. A failure shows the service's message; a success records the user with the
    /// connectivity service and navigates away.
    /// </summary>
    private async Task LoginAsync()
    {
        if (_isBusy)
        {
            return;
        }

        if (_isPinLogin)
        {
            // The normalized PIN is written back into the model, so the field shows what will be
            // sent. For example, "12-34 5" becomes "12345", while "12a" becomes "12" and is
            // rejected below.
            _model.Password = NormalizePin(_model.Password);
            if (_model.Password.Length < 4)
            {
                // Only the lower bound needs checking here, because NormalizePin already caps the
                // PIN at eight digits.
                Snackbar.Add("Enter a 4 to 8 digit PIN.", Severity.Warning);
                return;
            }
        }

        Snackbar.Clear();
        _isBusy = true;
        // StateHasChanged followed by Task.Yield lets the disabled button and loader render before
        // the auth call begins.
        StateHasChanged();
        await Task.Yield();

        var loginTask = AuthService.LoginAsync(_model);
        // The auth call and the delay run at the same time, so the wait is whichever takes longer:
        // a 300 ms login still waits 1200 ms, and a 2000 ms login waits 2000 ms.
        var minimumCeremonyTask = Task.Delay(1200);
        // If the login task faults, WhenAll rethrows that exception here once both tasks have
        // finished, and _isBusy stays true.
        await Task.WhenAll(loginTask, minimumCeremonyTask);

        // The task has already completed, so awaiting it again only unwraps the result.
        var result = await loginTask;
        _isBusy = false;

        if (!result.IsSuccess)
        {
            // The service's message is shown as a warning and the form stays in place with the
            // entered values kept.
            Snackbar.Add(result.Message, Severity.Warning);
            _isBusy = false;
            return;
        }

        // User id and display name go to the connectivity service before navigation; if the result
        // has no user, both arguments are null.
        await OutletConnectivity.UpdateCurrentDeviceUserAsync(result.User?.UserId, result.User?.DisplayName);
        Navigation.NavigateTo(GetPostLoginUrl(), forceLoad: false, replace: true);
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        // Compares against the DOM key name "Enter"; every other key is ignored.
        if (args.Key == "Enter")
        {
            await LoginAsync();
        }
    }

    /// <summary>
    /// Opens the dial pad seeded with the current secret text. The field is overwritten only when
    /// the dialog closes without cancelling and returns a string. The returned PIN is not
    /// normalized here; that happens when LoginAsync submits.
    /// </summary>
    private async Task OpenPinDialPadAsync()
    {
        var parameters = new DialogParameters<StaffPinDialDialog>
        {
            { dialog => dialog.Pin, _model.Password }
        };

        // Escape closes the dialog, which counts as a cancel and leaves the field unchanged; the
        // dialog is extra-small and fills that width.
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.ExtraSmall,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<StaffPinDialDialog>("Quick PIN", parameters, options);
        var result = await dialog.Result;
        if (result is not null
            && !result.Canceled
            && result.Data is string pin)
        {
            _model.Password = pin;
        }
    }

    /// <summary>
    /// Keeps only characters that char.IsDigit accepts, which covers any Unicode decimal digit,
    /// then the first eight of them. A null input gives an empty string, which fails the four-digit
    /// check in LoginAsync.
    /// </summary>
    private static string NormalizePin(string? value)
    {
        return new string((value ?? string.Empty)
            .Where(char.IsDigit)
            .Take(8)
            .ToArray());
    }

    /// <summary>
    /// Returns /dashboard for an empty return URL, a foreign absolute URL, anything not rooted in a
    /// single slash, and the login page itself. Otherwise it returns the trimmed path and query.
    /// </summary>
    private string GetPostLoginUrl()
    {
        if (string.IsNullOrWhiteSpace(ReturnUrl))
        {
            return "/dashboard";
        }

        var candidate = ReturnUrl.Trim();

        if (Uri.TryCreate(candidate, UriKind.Absolute, out var absolute) && !absolute.IsFile)
        {
            var baseUri = new Uri(Navigation.BaseUri);

            if (!string.Equals(absolute.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase)
                || absolute.Port != baseUri.Port)
            {
                return "/dashboard";
            }

            candidate = absolute.PathAndQuery;
        }

        // A value must start with exactly one slash. Values starting with "//" or "/\" are refused
        // because browsers resolve them against a different host.
        if (!candidate.StartsWith("/", StringComparison.Ordinal)
            || candidate.StartsWith("//", StringComparison.Ordinal)
            || candidate.StartsWith("/\\", StringComparison.Ordinal))
        {
            return "/dashboard";
        }

        // Redirecting back to the login route would bring the user straight back to this page, so
        // "/login" and "/login?..." fall back to the dashboard, matched case-insensitively.
        if (candidate.Equals("/login", StringComparison.OrdinalIgnoreCase)
            || candidate.StartsWith("/login?", StringComparison.OrdinalIgnoreCase))
        {
            return "/dashboard";
        }

        // What remains is a same-origin path that GetPostLoginUrl passes to NavigateTo unchanged,
        // including its query string.
        return candidate;
    }
}
