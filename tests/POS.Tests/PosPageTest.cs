using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Web;
using PosApi;

// Each test class starts its own stand-in and renders against it: one at a time keeps the two-core CI machine's timing steady.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POS.Tests;

/// <summary>
/// A bunit context with the services registered as POS.Web's Program.cs registers them, talking to the
/// POS API stand-in started in process (no network traffic).
/// </summary>
public abstract class PosPageTest : BunitContext, IAsyncLifetime
{
    public const string OwnerUserName = "owner";
    public const string OwnerPassword = "Owner@123";

    // Pages render against the in-process stand-in: on a loaded two-core machine a second is not always enough.
    static PosPageTest() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    protected PosPageTest() : this([])
    {
    }

    /// <param name="settings">Further host settings, as POS.Web's appsettings.json or command line would give them.</param>
    protected PosPageTest(IEnumerable<KeyValuePair<string, string?>> settings)
    {
        // Each test instance starts its own in-process API host. It is disposed after the rendered
        // components.
        Api = new WebApplicationFactory<PosStore>();
        // Unconfigured JS calls return defaults instead of throwing, so a test sets up only the
        // calls it checks.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The extra settings come after the base address, so a later source can override it.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["PosApi:BaseAddress"] = Api.Server.BaseAddress.ToString() })
            .AddInMemoryCollection(settings)
            .Build();
        Services.AddPosWeb(configuration);
        // Registered after AddPosWeb so the named client's requests go to the in-process host's
        // handler, never the network.
        Services.AddHttpClient("POS.Api").ConfigurePrimaryHttpMessageHandler(() => Api.Server.CreateHandler());
    }

    protected WebApplicationFactory<PosStore> Api { get; }

    protected T Service<T>() where T : notnull => Services.GetRequiredService<T>();

    protected async Task<LoginResultDto> SignInAsync(string userName = OwnerUserName, string password = OwnerPassword)
    {
        var login = await Service<IClientAuthService>().LoginAsync(new LoginRequestDto { UserName = userName, Password = password });
        // The login message is shown when sign-in fails.
        Assert.True(login.IsSuccess, login.Message);
        return login;
    }

    /// <summary>Renders the providers that PosMainLayout hosts, so the page's dialogs, snackbars and popovers show.</summary>
    protected IRenderedComponent<MudDialogProvider> RenderProviders()
    {
        Render<MudPopoverProvider>();
        Render<MudSnackbarProvider>();
        return Render<MudDialogProvider>();
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services only dispose asynchronously: xunit awaits this before its synchronous Dispose.
    async Task IAsyncLifetime.DisposeAsync() => await DisposeAsync();

    protected override async ValueTask DisposeAsyncCore()
    {
        // Components are disposed first, while the API host they may still call is running.
        await base.DisposeAsyncCore();
        await Api.DisposeAsync();
    }
}
