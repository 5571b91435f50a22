/*
 * Menu records for admin screens: AdminMenuDto is the read shape and MenuUpsertDto the
 * create/update shape. Both start out active.
 */
namespace POS.Shared.Dtos;

public class AdminMenuDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

public class MenuUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
