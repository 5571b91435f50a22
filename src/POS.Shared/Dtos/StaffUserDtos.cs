/*
 * Staff, role and permission shapes. The staff read shape shows the role by name, while the upsert
 * refers to it by RoleId, and both carry the staff member's outlet ids. Roles hold permission
 * codes that match PermissionDto.Code.
 */
namespace POS.Shared.Dtos;

public class StaffUserDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string RoleName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to false here but true on StaffUserUpsertDto, so an unset read value shows as
    /// inactive.
    /// </summary>
    public bool IsActive { get; set; }
    public List<int> OutletIds { get; set; } = new();
}

public class StaffUserUpsertDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public int RoleId { get; set; }
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public List<int> OutletIds { get; set; } = new();
}

public class RoleDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<string> PermissionCodes { get; set; } = new();
    public bool IsActive { get; set; } = true;
}

public class RoleUpsertDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<string> PermissionCodes { get; set; } = new();
    public bool IsActive { get; set; } = true;
}

public class PermissionDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
