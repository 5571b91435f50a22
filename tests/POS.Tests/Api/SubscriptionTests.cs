/*
 * Exercises the subscription flow with two sessions. The owner client reads the starting trial
 * plan, and the platform client changes it to "growth". The owner then sees the new plan, its
 * entry in the plan list, a PlanChanged event at the top of the events, and an alert that becomes
 * read once marked. The final assertion shows that the owner's own client is refused when it tries
 * to change the subscription.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class SubscriptionTests
{
    [Fact]
    public async Task ATenantStartsOnTrialAndAChangeIsStoredWithItsEventAndAlert()
    {
        await using var api = await ApiFixture.StartAsync();
        var owner = api.Client<OwnerAdminApiClient>();
        // Signing in with the platform credentials gives a second client that acts as the
        // platform, while the parameterless client stays on the fixture's default session.
        var platform = api.Client<OwnerAdminApiClient>(await api.SignInAsync(ApiFixture.PlatformUser, ApiFixture.PlatformPassword));
        var trial = await owner.GetSubscriptionAsync();

        var changed = await platform.ChangeSubscriptionAsync(new SubscriptionChangeDto
        {
            ClientTenantId = trial.Data!.ClientTenantId, PlanCode = "growth", Status = "Active", BillingCycle = "Monthly", Amount = 999, MaxOutlets = 3,
            EndsAt = DateTime.UtcNow.AddMonths(1), Reason = "Upgrade"
        });
        var alert = (await owner.GetSubscriptionAlertsAsync()).Data!.First();
        await owner.MarkSubscriptionAlertReadAsync(alert.Id);

        Assert.Equal(("TRIAL", "Trial", 1), (trial.Data.PlanCode, trial.Data.Status, trial.Data.MaxOutlets));
        // The plan code was sent as lower-case "growth" and is expected back as "GROWTH", so plan
        // codes come back upper-cased.
        Assert.Equal(("GROWTH", "Active", 3), (changed.Data!.PlanCode, changed.Data.Status, changed.Data.MaxOutlets));
        Assert.Equal("GROWTH", (await owner.GetSubscriptionAsync()).Data!.PlanCode);
        Assert.Contains((await owner.GetSubscriptionPlansAsync()).Data!, p => p.Code == "GROWTH" && p.Amount == 999);
        Assert.Equal("PlanChanged", (await owner.GetSubscriptionEventsAsync()).Data!.First().EventType);
        Assert.True((await owner.GetSubscriptionAlertsAsync()).Data!.Single(a => a.Id == alert.Id).IsRead);
        Assert.False((await owner.ChangeSubscriptionAsync(new SubscriptionChangeDto { PlanCode = "FREE", Status = "Active" })).IsSuccess);
    }
}
