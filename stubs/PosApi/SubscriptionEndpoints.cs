// Stands in for the POS API (the real server is not in this project): super-admin client save and platform fleet,
// and the subscription plans, current subscription, events, alerts and change.
using POS.Shared.Dtos;

namespace PosApi;

public static class SubscriptionEndpoints
{
    public static void MapSubscriptionEndpoints(this WebApplication app)
    {
        app.MapPost("api/super-admin/clients", (ClientTenantUpsertDto request, HttpContext http, PosStore store) => store.SaveClient(http.CurrentUser(), request));
        app.MapGet("api/super-admin/fleet", (HttpContext http, PosStore store) => store.Fleet(http.CurrentUser()));

        var subscriptions = app.MapGroup("api/subscriptions");
        subscriptions.MapGet("plans", (PosStore store) => store.Plans());
        subscriptions.MapGet("current", (int? clientTenantId, HttpContext http, PosStore store) => store.Subscription(http.CurrentUser(), clientTenantId));
        subscriptions.MapGet("events", (int? clientTenantId, HttpContext http, PosStore store) => store.SubscriptionEventsOf(http.CurrentUser(), clientTenantId));
        subscriptions.MapGet("alerts", (int? clientTenantId, HttpContext http, PosStore store) => store.SubscriptionAlertsOf(http.CurrentUser(), clientTenantId));
        subscriptions.MapPost("alerts/{id:long}/read", (long id, HttpContext http, PosStore store) => AdminEndpoints.Done(() => store.MarkAlertRead(http.CurrentUser(), id)));
        subscriptions.MapPost("change", (SubscriptionChangeDto request, HttpContext http, PosStore store) => store.ChangeSubscription(http.CurrentUser(), request));
    }
}
