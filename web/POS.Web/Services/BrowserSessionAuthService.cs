/*
 * Holds one scope's sign-in state in fields and keeps its token in browser localStorage. Login and
 * logout update the fields and storage, then notify Blazor of the new state. The first read of the
 * user or token restores the session from storage and checks the token with the API. Claims built
 * from the user record drive Blazor's role and permission checks.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Web.Services;

public sealed class BrowserSessionAuthService(AuthApiClient authApi, IJSRuntime js) : AuthenticationStateProvider, IClientAuthService
{
    private const string StorageKey = "galdano.session";

    private string? _token;
    private AuthUserDto? _user;
    /// <summary>
    /// True after a restore attempt, login or logout; it stays false when storage was unreachable,
    /// so a later call retries the restore.
    /// </summary>
    private bool _restored;

    public async Task<LoginResultDto> LoginAsync(LoginRequestDto request)
    {
        var result = await authApi.LoginAsync(request);
        // A call that returns no data becomes a failed login carrying the API's error message, or
        // a default message.
        var login = result.Data ?? new LoginResultDto { IsSuccess = false, Message = result.ErrorMessage ?? "Unable to sign in." };
        if (!login.IsSuccess)
        {
            return login;
        }

        _token = login.Token;
        _user = login.User;
        _restored = true;
        await js.InvokeVoidAsync("localStorage.setItem", StorageKey, _token);
        NotifyAuthenticationStateChanged(Task.FromResult(BuildState(_user)));
        return login;
    }

    public async Task<AuthUserDto?> GetCurrentUserAsync()
    {
        if (!_restored)
        {
            await RestoreAsync();
        }

        return _user;
    }

    public async Task<string?> GetSessionTokenAsync()
    {
        // Runs the restore first, so a token kept in storage is available on the scope's first
        // request.
        await GetCurrentUserAsync();
        return _token;
    }

    public async Task LogoutAsync()
    {
        if (!string.IsNullOrWhiteSpace(_token))
        {
            await authApi.LogoutAsync(_token);
        }

        _token = null;
        _user = null;
        // Marking the state as restored stops later reads from going back to storage.
        _restored = true;
        await js.InvokeVoidAsync("localStorage.removeItem", StorageKey);
        NotifyAuthenticationStateChanged(Task.FromResult(BuildState(null)));
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync() => BuildState(await GetCurrentUserAsync());

    private async Task RestoreAsync()
    {
        string? token;
        try
        {
            token = await js.InvokeAsync<string?>("localStorage.getItem", StorageKey);
        }
        catch (InvalidOperationException)
        {
            return; // prerendering: the browser's storage is read once the circuit is interactive
        }

        if (!string.IsNullOrWhiteSpace(token))
        {
            var me = await authApi.MeAsync(token);
            if (me.IsSuccess && me.Data is not null)
            {
                _token = token;
                _user = me.Data;
            }
            else if (!me.IsUnavailable)
            {
                // The token is removed only when the API answered without a user. If the API is
                // unavailable, the token stays stored, but this instance is still marked restored
                // and remains signed out.
                await js.InvokeVoidAsync("localStorage.removeItem", StorageKey);
            }
        }

        _restored = true;
    }

    private static AuthenticationState BuildState(AuthUserDto? user)
    {
        if (user is null)
        {
            // An identity with no authentication type reports IsAuthenticated as false.
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        }

        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.UserId.ToString()),
            new(ClaimTypes.Name, user.DisplayName),
            new("user_type", user.UserType)
        };
        // RoleCode and UserType each become a role claim when they are not blank. For example,
        // RoleCode "Manager" with UserType "Staff" gives two roles.
        claims.AddRange(new[] { user.RoleCode, user.UserType }
            .Where(role => !string.IsNullOrWhiteSpace(role))
            .Select(role => new Claim(ClaimTypes.Role, role)));
        claims.AddRange(user.PermissionCodes.Select(code => new Claim("permission", code)));
        // Naming the "PosApi" authentication type makes the identity count as authenticated.
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "PosApi")));
    }
}
