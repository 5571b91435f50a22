/*
 * Read-only description of the shell the app runs in: form-factor flags, display labels, outlet
 * hub support and product name, version and platform.
 */
namespace POS.Shared.Services;

public interface IAppShellProfile
{
    bool IsPhone { get; }
    bool IsTablet { get; }
    bool IsDesktopLike { get; }
    string WorkspaceLabel { get; }
    string NavigationHint { get; }
    bool SupportsOutletHub { get; }
    string ProductName { get; }
    string ProductVersion { get; }
    string PlatformLabel { get; }
}
