// Stands in for the POS API (the real server is not in this project): an in-memory app on http://localhost:5157
// (appsettings "Urls") seeded from appsettings "Seed"; every api route needs a bearer session token except the ones below.
using PosApi;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(new PosStore(builder.Configuration.GetSection("Seed").Get<SeedOptions>() ?? new SeedOptions()));

var app = builder.Build();
string[] anonymousPrefixes = ["/api/auth/login", "/api/captain-sync", "/api/digital-menus", "/api/outlet-hub"];

app.Use(async (context, next) =>
{
    var store = context.RequestServices.GetRequiredService<PosStore>();
    await store.Gate.WaitAsync();
    try
    {
        var path = context.Request.Path;
        if (path.StartsWithSegments("/api") && !anonymousPrefixes.Any(prefix => path.StartsWithSegments(prefix)))
        {
            var user = context.SessionToken() is { Length: > 0 } token ? store.FindSession(token) : null;
            if (user is null)
            {
                await Results.Problem("Sign in to continue.", statusCode: StatusCodes.Status401Unauthorized, title: "Unauthorized").ExecuteAsync(context);
                return;
            }

            context.Items[typeof(StoreUser)] = user;
        }

        await next(context);
    }
    catch (ApiProblemException problem) when (!context.Response.HasStarted)
    {
        await Results.Problem(problem.Message, statusCode: problem.Status, title: problem.Title).ExecuteAsync(context);
    }
    finally
    {
        store.Gate.Release();
    }
});

app.MapAuthEndpoints();
app.MapCatalogEndpoints();
app.MapCustomerEndpoints();
app.MapInvoiceEndpoints();
app.MapInventoryEndpoints();
app.MapOwnerAdminEndpoints();
app.MapTableEndpoints();
app.MapPrintJobEndpoints();
app.MapAdminEndpoints();
app.MapSubscriptionEndpoints();
app.MapPurchasingEndpoints();
app.MapShiftEndpoints();
app.MapDigitalOrderEndpoints();
app.MapOutletHubEndpoints();

app.Run();

public partial class Program;
