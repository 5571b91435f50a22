/*
 * Request and result shapes for the captain sync code exchange. The result links the code to an
 * outlet, its name and an optional client tenant.
 */
namespace POS.Shared.Dtos;

public class CaptainSyncRequestDto
{
    public string SyncCode { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string ServerHint { get; set; } = string.Empty;
}

public class CaptainSyncResultDto
{
    public string SyncCode { get; set; } = string.Empty;
    public int OutletId { get; set; }
    public int? ClientTenantId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string ServerHint { get; set; } = string.Empty;
}
