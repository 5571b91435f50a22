using POS.Web;
using POS.Web.Components;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddPosWeb(builder.Configuration);

var app = builder.Build();

app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(POS.Shared.Components.Layout.AuthLayout).Assembly)
    .AllowAnonymous(); // the session lives in the browser: AuthorizeRouteView checks [Authorize] pages once the circuit is interactive

app.Run();
