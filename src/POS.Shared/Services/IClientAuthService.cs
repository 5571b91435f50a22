/*
 * Client login contract: log in, then read the current user or session token, both possibly null,
 * and log out.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public interface IClientAuthService
{
    Task<LoginResultDto> LoginAsync(LoginRequestDto request);
    Task<AuthUserDto?> GetCurrentUserAsync();
    Task<string?> GetSessionTokenAsync();
    Task LogoutAsync();
}
