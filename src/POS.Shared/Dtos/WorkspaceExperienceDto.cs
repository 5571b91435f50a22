/*
 * Describes which POS experiences a tenant workspace may use. By default retail is allowed, food
 * is not, and the profile code is GENERAL_RETAIL.
 */
namespace POS.Shared.Dtos;

public class WorkspaceExperienceDto
{
    public int ClientTenantId { get; set; }
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public string PreferredPosExperience { get; set; } = "Retail";
    public bool CanUseRetailPos { get; set; } = true;
    public bool CanUseFoodPos { get; set; }
    public List<string> EnabledFeatureCodes { get; set; } = new();
    public List<int> ConfiguredInvoiceSeriesOutletIds { get; set; } = new();
}
