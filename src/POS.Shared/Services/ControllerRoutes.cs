/*
 * Route constants built at compile time from ApiRoutes bases. For example, SubscriptionPlans is
 * ApiRoutes.Subscriptions followed by "/plans", so changing a base moves every route built on it.
 */
using POS.Shared.Constants;

namespace POS.Shared.Services;

public static class ControllerRoutes
{
    public const string OwnerAdmin = ApiRoutes.OwnerAdmin;
    public const string SuperAdminClients = ApiRoutes.SuperAdmin + "/clients";
    public const string SuperAdminFleet = ApiRoutes.SuperAdmin + "/fleet";
    public const string SubscriptionPlans = ApiRoutes.Subscriptions + "/plans";
    public const string SubscriptionCurrent = ApiRoutes.Subscriptions + "/current";
    public const string SubscriptionEvents = ApiRoutes.Subscriptions + "/events";
    public const string SubscriptionAlerts = ApiRoutes.Subscriptions + "/alerts";
    public const string SubscriptionChange = ApiRoutes.Subscriptions + "/change";
}
