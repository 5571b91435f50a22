/*
 * Describes print routes that send a print type to a named printer over a connection type. A route
 * can be narrowed by service mode, station, counter or a set of categories, and it sets copies,
 * paper profile, template, density, font scale and line width. The read model adds the outlet
 * name; the upsert model carries the same settings for saving. InstalledPrinterDto gives a printer
 * name and whether it is marked as default.
 */
namespace POS.Shared.Dtos;

public class PrintRouteDto
{
    public int Id { get; set; }
    /// <summary>
    /// OutletId is nullable, so a route need not be tied to one outlet.
    /// </summary>
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string RouteName { get; set; } = string.Empty;
    public string PrintType { get; set; } = "Receipt";
    public string ServiceMode { get; set; } = "All";
    public string StationName { get; set; } = string.Empty;
    public string CounterName { get; set; } = string.Empty;
    /// <summary>
    /// Categories are held as a single string, CategoryIdsCsv, rather than as a list.
    /// </summary>
    public string CategoryIdsCsv { get; set; } = string.Empty;
    public string DeviceAlias { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    public string ConnectionType { get; set; } = "Browser";
    public string Address { get; set; } = string.Empty;
    public int Copies { get; set; } = 1;
    public string PaperProfile { get; set; } = "Thermal80";
    public string PrintTemplate { get; set; } = "Standard";
    public int PrintDensity { get; set; } = 3;
    public int FontScale { get; set; } = 100;
    /// <summary>
    /// Defaults pair Thermal80 paper with 32 characters per line, font scale 100, density 3 and one
    /// copy; SafeWidthMm defaults to zero.
    /// </summary>
    public int LineWidthChars { get; set; } = 32;
    public int SafeWidthMm { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}

public class PrintRouteUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string RouteName { get; set; } = string.Empty;
    public string PrintType { get; set; } = "Receipt";
    public string ServiceMode { get; set; } = "All";
    public string StationName { get; set; } = string.Empty;
    public string CounterName { get; set; } = string.Empty;
    public string CategoryIdsCsv { get; set; } = string.Empty;
    public string DeviceAlias { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    public string ConnectionType { get; set; } = "Browser";
    public string Address { get; set; } = string.Empty;
    public int Copies { get; set; } = 1;
    public string PaperProfile { get; set; } = "Thermal80";
    public string PrintTemplate { get; set; } = "Standard";
    public int PrintDensity { get; set; } = 3;
    public int FontScale { get; set; } = 100;
    public int LineWidthChars { get; set; } = 32;
    public int SafeWidthMm { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}

public class InstalledPrinterDto
{
    public string Name { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
}
