internal sealed class BridgeLaunchOptions
{
    public bool StartMinimized { get; set; }
    public bool? StartBridgeOnLaunch { get; set; }

    public static BridgeLaunchOptions Parse(string[] args)
    {
        bool Has(string flag) => args.Any(arg => string.Equals(arg, flag, StringComparison.OrdinalIgnoreCase));
        return new BridgeLaunchOptions
        {
            StartMinimized = Has("--minimized"),
            StartBridgeOnLaunch = Has("--start") ? true : Has("--no-start") ? false : null,
        };
    }
}
