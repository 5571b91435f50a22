using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Web;

public static class PosWebServiceCollectionExtensions
{
    public static IServiceCollection AddPosWeb(this IServiceCollection services, IConfiguration configuration)
    {
        var apiBaseAddress = new Uri((configuration["PosApi:BaseAddress"] ?? "http://localhost:5157/").TrimEnd('/') + "/");

        services.AddMudServices();
        services.AddPosSharedServices();
        services.AddHttpClient("POS.Api", client => client.BaseAddress = apiBaseAddress);
        services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("POS.Api"));

        services.AddScoped<BrowserSessionAuthService>();
        services.AddScoped<IClientAuthService>(sp => sp.GetRequiredService<BrowserSessionAuthService>());
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<BrowserSessionAuthService>());
        services.AddCascadingAuthenticationState();
        services.AddAuthorizationCore();

        services.AddSingleton<IAppShellProfile, BrowserAppShellProfile>();
        services.AddScoped<IOutletConnectivityService>(_ => new CloudOnlyOutletConnectivityService(apiBaseAddress));

        return services;
    }
}
