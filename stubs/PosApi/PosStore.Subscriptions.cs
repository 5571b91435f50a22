// Stands in for the POS API (the real server is not in this project): client save and the platform fleet (super admin),
// and subscriptions. A tenant starts on the trial plan that ClientTenantDto's defaults describe; a change stores what it
// is sent (a plan code not seen before becomes a plan), logs an event and an alert, and mirrors the plan onto the client.
// Only the platform administrator (a user of no tenant) saves clients and changes subscriptions; nothing here lifts a limit.
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    private readonly Dictionary<int, TenantSubscriptionDto> _subscriptions = [];

    public List<SubscriptionPlanDto> SubscriptionPlans { get; } = [];
    public List<SubscriptionEventDto> SubscriptionEvents { get; } = [];
    public List<SubscriptionAlertDto> SubscriptionAlerts { get; } = [];

    private static void RequirePlatformAdmin(StoreUser user)
    {
        if (user.ClientTenantId is not null) throw new ApiProblemException("Only the platform administrator can do this.", 403, "Forbidden");
    }

    public List<SubscriptionPlanDto> Plans()
    {
        var trial = new ClientTenantDto();
        if (!SubscriptionPlans.Any(p => p.Code == trial.SubscriptionPlanCode))
        {
            SubscriptionPlans.Add(new SubscriptionPlanDto
            {
                Id = NextId<SubscriptionPlanDto>(), Code = trial.SubscriptionPlanCode, Name = trial.SubscriptionPlanName, BillingCycle = trial.SubscriptionBillingCycle,
                MaxOutlets = trial.SubscriptionMaxOutlets, MaxUsers = trial.SubscriptionMaxUsers, MaxDevicesPerOutlet = trial.SubscriptionMaxDevicesPerOutlet, IsActive = true
            });
        }

        return SubscriptionPlans.OrderBy(p => p.Amount ?? 0).ThenBy(p => p.Name).ToList();
    }

    private void SubscriptionEvent(int clientId, string eventType, TenantSubscriptionDto subscription, string reason, DateTime at)
    {
        SubscriptionEvents.Add(new SubscriptionEventDto
        {
            Id = NextId<SubscriptionEventDto>(), ClientTenantId = clientId, EventType = eventType, PlanCode = subscription.PlanCode,
            Status = subscription.Status, Reason = reason, CreatedAt = at
        });
        SubscriptionAlerts.Add(new SubscriptionAlertDto
        {
            Id = NextId<SubscriptionAlertDto>(), ClientTenantId = clientId, AlertType = eventType, CreatedAt = at,
            Message = $"{subscription.PlanName}: {subscription.Status}" + (subscription.EndsAt is { } ends ? $" until {ends:dd MMM yyyy}." : ".")
        });
    }

    private TenantSubscriptionDto SubscriptionOf(ClientTenantDto client)
    {
        if (!_subscriptions.TryGetValue(client.Id, out var subscription))
        {
            _subscriptions[client.Id] = subscription = new TenantSubscriptionDto
            {
                Id = NextId<TenantSubscriptionDto>(), ClientTenantId = client.Id, PlanCode = client.SubscriptionPlanCode, PlanName = client.SubscriptionPlanName,
                Status = client.SubscriptionStatus, BillingCycle = client.SubscriptionBillingCycle, StartsAt = client.CreatedAt,
                EndsAt = client.SubscriptionEndsAt ?? client.TrialEndsAt, GraceEndsAt = client.SubscriptionGraceEndsAt, MaxOutlets = client.SubscriptionMaxOutlets,
                MaxUsers = client.SubscriptionMaxUsers, MaxDevicesPerOutlet = client.SubscriptionMaxDevicesPerOutlet, UpdatedAt = client.CreatedAt
            };
            SubscriptionEvent(client.Id, "Started", subscription, "Workspace created", client.CreatedAt);
        }

        var bridges = PrintBridges.Where(b => Outlets.Any(o => o.Id == b.OutletId && o.ClientTenantId == client.Id)).ToList();
        subscription.ClientCode = client.Code;
        subscription.ClientName = client.Name;
        subscription.OutletCount = Outlets.Count(o => o.ClientTenantId == client.Id);
        subscription.UserCount = Users.Count(u => u.ClientTenantId == client.Id);
        subscription.RegisteredDeviceCount = bridges.Count;
        subscription.Features = client.EnabledFeatureCodes.Select(code => new SubscriptionFeatureDto { Code = code, Name = ActionName(code), IsEnabled = true }).ToList();
        foreach (var app in subscription.AppEntitlements.Where(a => a.AppCode == SubscriptionAppCodes.PrintBridge))
        {
            app.RegisteredCount = bridges.Count;
            app.OnlineCount = bridges.Count(b => OnlineBridge(b.OutletId!.Value) == b);
        }

        return subscription;
    }

    public TenantSubscriptionDto Subscription(StoreUser user, int? clientTenantId) => SubscriptionOf(Client(user, clientTenantId));

    public List<SubscriptionEventDto> SubscriptionEventsOf(StoreUser user, int? clientTenantId)
    {
        var client = Client(user, clientTenantId);
        SubscriptionOf(client);
        return SubscriptionEvents.Where(e => e.ClientTenantId == client.Id).OrderByDescending(e => e.Id).ToList();
    }

    public List<SubscriptionAlertDto> SubscriptionAlertsOf(StoreUser user, int? clientTenantId)
    {
        var client = Client(user, clientTenantId);
        SubscriptionOf(client);
        return SubscriptionAlerts.Where(a => a.ClientTenantId == client.Id).OrderByDescending(a => a.Id).ToList();
    }

    public void MarkAlertRead(StoreUser user, long id)
        => (SubscriptionAlerts.FirstOrDefault(a => a.Id == id && Sees(user, a.ClientTenantId))
            ?? throw new ApiProblemException($"Alert {id} was not found.", 404, "Not found")).IsRead = true;

    public TenantSubscriptionDto ChangeSubscription(StoreUser user, SubscriptionChangeDto request)
    {
        RequirePlatformAdmin(user);
        var code = request.PlanCode.Trim().ToUpperInvariant();
        if (code.Length == 0 || request.Status.Trim().Length == 0) throw new ApiProblemException("Plan code and status are required.");
        if (request.EndsAt <= request.StartsAt) throw new ApiProblemException("The subscription must end after it starts.");
        var client = Client(user, request.ClientTenantId);
        var plan = Plans().FirstOrDefault(p => p.Code == code);
        if (plan is null)
        {
            var trial = Plans().First(p => p.Code == new ClientTenantDto().SubscriptionPlanCode);
            SubscriptionPlans.Add(plan = new SubscriptionPlanDto
            {
                Id = NextId<SubscriptionPlanDto>(), Code = code, Name = ActionName(code), BillingCycle = request.BillingCycle.Trim(), Currency = request.Currency.Trim(),
                Amount = request.Amount, MaxOutlets = request.MaxOutlets ?? trial.MaxOutlets, MaxUsers = request.MaxUsers ?? trial.MaxUsers,
                MaxDevicesPerOutlet = request.MaxDevicesPerOutlet ?? trial.MaxDevicesPerOutlet, IsActive = true
            });
        }

        var subscription = SubscriptionOf(client);
        var eventType = subscription.PlanCode != plan.Code ? "PlanChanged" : subscription.Status != request.Status.Trim() ? "StatusChanged" : "Updated";
        var now = DateTime.UtcNow;
        subscription.PlanCode = plan.Code;
        subscription.PlanName = plan.Name;
        subscription.Status = request.Status.Trim();
        subscription.BillingCycle = request.BillingCycle.Trim();
        subscription.Currency = request.Currency.Trim();
        subscription.Amount = request.Amount ?? plan.Amount;
        subscription.StartsAt = request.StartsAt ?? now;
        subscription.EndsAt = request.EndsAt;
        subscription.GraceEndsAt = request.GraceEndsAt;
        subscription.AutoRenew = request.AutoRenew;
        subscription.CancelAtPeriodEnd = request.CancelAtPeriodEnd;
        subscription.CancelledAt = subscription.Status == "Cancelled" ? now : null;
        subscription.CancellationReason = subscription.Status == "Cancelled" ? request.Reason.Trim() : string.Empty;
        subscription.MaxOutlets = request.MaxOutlets ?? plan.MaxOutlets;
        subscription.MaxUsers = request.MaxUsers ?? plan.MaxUsers;
        subscription.MaxDevicesPerOutlet = request.MaxDevicesPerOutlet ?? plan.MaxDevicesPerOutlet;
        subscription.AppEntitlements = request.AppEntitlements.Select(a => new SubscriptionAppEntitlementDto
        {
            AppCode = a.AppCode.Trim().ToUpperInvariant(), DisplayName = SubscriptionAppCodes.DisplayName(a.AppCode), AllowedCount = a.AllowedCount
        }).ToList();
        subscription.ExternalReference = request.ExternalReference.Trim();
        subscription.Notes = request.Notes.Trim();
        subscription.UpdatedAt = now;

        client.SubscriptionPlanCode = plan.Code;
        client.SubscriptionPlanName = plan.Name;
        client.SubscriptionStatus = subscription.Status;
        client.SubscriptionBillingCycle = subscription.BillingCycle;
        client.SubscriptionEndsAt = subscription.EndsAt;
        client.SubscriptionGraceEndsAt = subscription.GraceEndsAt;
        client.SubscriptionMaxOutlets = subscription.MaxOutlets;
        client.SubscriptionMaxUsers = subscription.MaxUsers;
        client.SubscriptionMaxDevicesPerOutlet = subscription.MaxDevicesPerOutlet;
        SubscriptionEvent(client.Id, eventType, subscription, request.Reason.Trim(), now);
        return SubscriptionOf(client);
    }

    public ClientTenantDto SaveClient(StoreUser user, ClientTenantUpsertDto request)
    {
        RequirePlatformAdmin(user);
        var code = request.Code.Trim().ToUpperInvariant();
        if (code.Length == 0 || request.Name.Trim().Length == 0) throw new ApiProblemException("Client code and name are required.");
        var client = request.Id > 0
            ? Clients.FirstOrDefault(c => c.Id == request.Id) ?? throw new ApiProblemException($"Client {request.Id} was not found.", 404, "Not found")
            : new ClientTenantDto { Id = NextId<ClientTenantDto>(), CreatedAt = DateTime.UtcNow, TrialEndsAt = DateTime.UtcNow.AddDays(14) };
        if (Clients.Any(c => c != client && c.Code == code)) throw new ApiProblemException($"Client code {code} is already in use.");
        client.Code = code;
        client.Name = request.Name.Trim();
        client.ContactName = request.ContactName.Trim();
        client.ContactPhone = request.ContactPhone.Trim();
        client.ContactEmail = request.ContactEmail.Trim();
        client.Country = request.Country.Trim();
        client.City = request.City.Trim();
        client.State = request.State.Trim();
        client.IsGstRegistered = request.IsGstRegistered;
        client.Gstin = request.Gstin.Trim().ToUpperInvariant();
        client.LegalName = request.LegalName.Trim();
        client.RequireHsnForGstBilling = request.RequireHsnForGstBilling;
        client.BusinessProfileCode = request.BusinessProfileCode.Trim();
        client.IsActive = request.IsActive;
        if (request.Id == 0) Clients.Add(client);
        SubscriptionOf(client);
        return ClientList(user).First(c => c.Id == client.Id);
    }

    public PlatformFleetDashboardDto Fleet(StoreUser user)
    {
        var clients = Clients.Where(c => Sees(user, c.Id)).OrderBy(c => c.Name).ToList();
        var bridges = PrintBridges.Where(b => Outlets.Any(o => o.Id == b.OutletId && clients.Any(c => c.Id == o.ClientTenantId))).ToList();
        return new PlatformFleetDashboardDto
        {
            GeneratedAtUtc = DateTime.UtcNow, TenantCount = clients.Count, ActiveTenantCount = clients.Count(c => c.IsActive),
            RegisteredAppCount = bridges.Count, OnlineAppCount = bridges.Count(b => OnlineBridge(b.OutletId!.Value) == b),
            Tenants = clients.Select(client =>
            {
                var subscription = SubscriptionOf(client);
                return new PlatformFleetTenantDto
                {
                    ClientTenantId = client.Id, ClientName = client.Name, ClientCode = client.Code, BusinessProfileCode = client.BusinessProfileCode,
                    IsActive = client.IsActive, SubscriptionStatus = subscription.Status, SubscriptionPlanName = subscription.PlanName,
                    OutletCount = subscription.OutletCount, AppEntitlements = subscription.AppEntitlements
                };
            }).ToList()
        };
    }
}
