/*
 * Registers the browser host's services: MudBlazor, the shared POS services, API access and
 * sign-in state, and outlet hub connectivity, all driven by the API base address and hub addresses
 * read from configuration. Each scope's HttpClient sends that scope's session token through the
 * named "POS.Api" pipeline. One BrowserSessionAuthService per scope serves both the client auth
 * interface and Blazor's authentication state.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;
using MudBlazor.Services;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Web;

public static class PosWebServiceCollectionExtensions
{
    public static IServiceCollection AddPosWeb(this IServiceCollection services, IConfiguration configuration)
    {
        // Trimming and re-adding the slash gives exactly one trailing slash, so a base ending in
        // /api becomes /api/ and relative paths append to it instead of replacing its last
        // segment.
        var apiBaseAddress = new Uri((configuration["PosApi:BaseAddress"] ?? "http://localhost:5157/").TrimEnd('/') + "/");
        // A missing section yields an empty array, which turns outlet hub support off below.
        var hubAddresses = configuration.GetSection("OutletHub:Addresses").Get<string[]>() ?? [];

        services.AddMudServices();
        services.AddPosSharedServices();
        services.AddHttpClient("POS.Api", client => client.BaseAddress = apiBaseAddress)
            .AddHttpMessageHandler(() => new OutletHubRoutingHandler(apiBaseAddress));
        // SessionTokenHandler wraps the named pipeline, which includes OutletHubRoutingHandler, so
        // requests carry the current scope's token.
        services.AddScoped(sp => new HttpClient(new SessionTokenHandler(sp.GetRequiredService<IClientAuthService>(),
            sp.GetRequiredService<IHttpMessageHandlerFactory>().CreateHandler("POS.Api"))) { BaseAddress = apiBaseAddress });

        services.AddScoped<BrowserSessionAuthService>();
        // Both registrations resolve the same scoped instance, so a login through
        // IClientAuthService changes what authorization sees.
        services.AddScoped<IClientAuthService>(sp => sp.GetRequiredService<BrowserSessionAuthService>());
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<BrowserSessionAuthService>());
        services.AddCascadingAuthenticationState();
        services.AddAuthorizationCore();

        services.AddSingleton<IAppShellProfile>(new BrowserAppShellProfile(hubAddresses.Length > 0));
        services.AddScoped<IOutletConnectivityService>(sp => new OutletHubConnectivityService(sp.GetRequiredService<IHttpClientFactory>(), apiBaseAddress, hubAddresses));
        services.AddScoped<CircuitHandler, OutletHubRoutingHandler.CircuitActivity>();

        return services;
    }
}
