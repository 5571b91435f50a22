/*
 * Registers the shared client-side API clients and state services with dependency injection, every
 * one as scoped, and returns the collection for chaining. It also offers an internal helper that
 * creates the POS named HttpClient.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using POS.Shared.Constants;

namespace POS.Shared.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Because registration is scoped, stateful services such as WorkspaceIdentityService and
    /// ActiveBillProtectionService share one instance within a scope, and that instance is reused
    /// by every consumer resolved there.
    /// </summary>
    public static IServiceCollection AddPosSharedServices(this IServiceCollection services)
    {
        services.AddScoped<DashboardApiClient>();
        services.AddScoped<CategoriesApiClient>();
        services.AddScoped<CustomersApiClient>();
        services.AddScoped<ProductsApiClient>();
        services.AddScoped<InvoicesApiClient>();
        services.AddScoped<ParkedBillsApiClient>();
        services.AddScoped<ShiftsApiClient>();
        services.AddScoped<InventoryApiClient>();
        services.AddScoped<GrnApiClient>();
        services.AddScoped<PurchaseOrderApiClient>();
        services.AddScoped<TableOrdersApiClient>();
        services.AddScoped<DigitalMenusApiClient>();
        services.AddScoped<PrintDispatchApiClient>();
        services.AddScoped<OwnerAdminApiClient>();
        services.AddScoped<OperatingExpensesApiClient>();
        services.AddScoped<AuthApiClient>();
        services.AddScoped<CaptainSyncApiClient>();
        services.AddScoped<CurrencyDisplayService>();
        services.AddScoped<ActiveBillProtectionService>();
        services.AddScoped<WorkspaceIdentityService>();
        services.AddScoped<WorkspaceApiClient>();
        services.AddScoped<RetailInventoryApiClient>();

        return services;
    }

    /// <summary>
    /// Resolves the client registered under ApiRoutes.HttpClientName, so base address and handlers
    /// come from whatever named registration uses that key.
    /// </summary>
    internal static HttpClient CreatePosApiClient(this IHttpClientFactory factory) => factory.CreateClient(ApiRoutes.HttpClientName);

}
