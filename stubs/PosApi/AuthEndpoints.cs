// Stands in for the POS API (the real server is not in this project): sign-in by user name, phone or email,
// the current user and sign-out.
using POS.Shared.Dtos;

namespace PosApi;

public static class AuthEndpoints
{
    public static string? SessionToken(this HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header["Bearer ".Length..].Trim() : null;
    }

    public static StoreUser CurrentUser(this HttpContext context) => (StoreUser)context.Items[typeof(StoreUser)]!;

    public static AuthUserDto ToAuthUser(this PosStore store, StoreUser user)
    {
        var role = store.RoleOf(user);
        return new AuthUserDto
        {
            UserId = user.Id,
            StaffUserId = user.StaffUserId,
            ClientTenantId = user.ClientTenantId,
            DisplayName = user.DisplayName,
            UserType = user.UserType,
            RoleCode = user.RoleCode,
            RoleName = role?.Name ?? user.RoleCode,
            PermissionCodes = role?.PermissionCodes.ToList() ?? [],
            OutletIds = store.OutletsOf(user).Select(o => o.Id).ToList()
        };
    }

    public static void MapAuthEndpoints(this WebApplication app)
    {
        app.MapPost("api/auth/login", (LoginRequestDto request, PosStore store) =>
        {
            var name = request.UserName?.Trim() ?? string.Empty;
            var user = store.Users.FirstOrDefault(u => u.IsActive && name.Length > 0
                && (u.UserName.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || u.PhoneNumber == name
                    || u.Email.Equals(name, StringComparison.OrdinalIgnoreCase))
                && (u.Password == request.Password || (u.Pin.Length > 0 && u.Pin == request.Password)));

            if (user is null)
            {
                return Results.Json(new LoginResultDto { IsSuccess = false, Message = "Invalid user name or password." }, statusCode: StatusCodes.Status401Unauthorized);
            }

            return Results.Ok(new LoginResultDto { IsSuccess = true, Message = "Signed in.", Token = store.OpenSession(user), User = store.ToAuthUser(user) });
        });

        app.MapGet("api/auth/me", (HttpContext http, PosStore store) => store.ToAuthUser(http.CurrentUser()));

        app.MapPost("api/auth/logout", (HttpContext http, PosStore store) =>
        {
            store.CloseSession(http.SessionToken()!);
            return Results.NoContent();
        });
    }
}
