/*
 * Login request and result shapes plus the signed-in user's profile. A result carries a success
 * flag, a message, a token and optionally the user, with role, permission codes and outlet ids.
 */
namespace POS.Shared.Dtos;

public class LoginRequestDto
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public class LoginResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so check it before reading the user's details.
    /// </summary>
    public AuthUserDto? User { get; set; }
}

public class AuthUserDto
{
    public int UserId { get; set; }
    public int? StaffUserId { get; set; }
    public int? ClientTenantId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string UserType { get; set; } = string.Empty;
    public string RoleCode { get; set; } = string.Empty;
    public string RoleName { get; set; } = string.Empty;
    public List<string> PermissionCodes { get; set; } = new();
    public List<int> OutletIds { get; set; } = new();
}
