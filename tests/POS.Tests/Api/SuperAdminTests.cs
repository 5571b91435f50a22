/*
 * Signs in as the platform user and saves a new client tenant. It then checks that the tenant is
 * listed, that its code is stored upper-cased, and that the fleet counts it with a Trial
 * subscription.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Api;

public class SuperAdminTests
{
    [Fact]
    public async Task ASavedClientIsListedAndCountedInTheFleetOnTrial()
    {
        await using var api = await ApiFixture.StartAsync();
        var platform = api.Client<OwnerAdminApiClient>(await api.SignInAsync(ApiFixture.PlatformUser, ApiFixture.PlatformPassword));

        var saved = await platform.SaveClientAsync(new ClientTenantUpsertDto { Code = "cafe2", Name = "Second Cafe", IsActive = true });
        var clients = await platform.GetClientsAsync();
        var fleet = await platform.GetPlatformFleetAsync();

        Assert.Equal("CAFE2", saved.Data!.Code);
        Assert.Contains(clients.Data!, c => c.Id == saved.Data.Id && c.Name == "Second Cafe");
        // A count of 2 after one save means the fixture already starts with one tenant.
        Assert.Equal(2, fleet.Data!.TenantCount);
        Assert.Equal("Trial", fleet.Data.Tenants.Single(t => t.ClientTenantId == saved.Data.Id).SubscriptionStatus);
    }
}
