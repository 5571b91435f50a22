/*
 * Describes the browser host's shell to the shared UI: a fixed desktop-style layout and labels,
 * outlet hub support passed in from configuration, and a version read from the assembly.
 */
using POS.Shared.Services;

namespace POS.Web.Services;

public sealed class BrowserAppShellProfile(bool supportsOutletHub) : IAppShellProfile
{
    public bool IsPhone => false;
    public bool IsTablet => false;
    public bool IsDesktopLike => true;
    public string WorkspaceLabel => "Browser workspace";
    public string NavigationHint => "Use the top bar to move between POS pages.";
    public bool SupportsOutletHub => supportsOutletHub;
    public string ProductName => "GaldaNo POS";
    public string ProductVersion => typeof(BrowserAppShellProfile).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    public string PlatformLabel => "Web browser";
}
