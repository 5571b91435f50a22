/*
 * Country, state and city lookup entries linked by code: each state names its country through
 * CountryCode, and each city its state through StateCode.
 */
namespace POS.Shared.Dtos;

public class LocationCountryDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class LocationStateDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string CountryCode { get; set; } = string.Empty;
}

public class LocationCityDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string StateCode { get; set; } = string.Empty;
}
