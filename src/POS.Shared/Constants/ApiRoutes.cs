/*
 * Collects the API route prefixes as string constants, one per resource area, so callers build
 * request paths from the same strings instead of repeating literals, along with the client name
 * used for API calls.
 */
namespace POS.Shared.Constants;

public static class ApiRoutes
{
    /// <summary>
    /// Each prefix has no leading or trailing slash, so callers add their own separator before any
    /// sub-path.
    /// </summary>
    public const string Dashboard = "api/dashboard";
    public const string Categories = "api/categories";
    public const string Customers = "api/customers";
    public const string Products = "api/products";
    public const string Invoices = "api/invoices";
    public const string ParkedBills = "api/parked-bills";
    public const string Shifts = "api/shifts";
    public const string Inventory = "api/inventory";
    public const string Grn = "api/grn";
    public const string PurchaseOrders = "api/purchase-orders";
    public const string TableOrders = "api/table-orders";
    public const string DigitalMenus = "api/digital-menus";
    public const string PrintJobs = "api/print-jobs";
    public const string OperatingExpenses = "api/operating-expenses";
    public const string OwnerAdmin = "api/owner-admin";
    public const string CaptainSync = "api/captain-sync";
    public const string SuperAdmin = "api/super-admin";
    public const string Auth = "api/auth";
    public const string Workspace = "api/workspace";
    public const string RetailInventory = "api/retail-inventory";
    public const string OutletHub = "api/outlet-hub";
    public const string OutletSync = "api/outlet-sync";
    public const string Subscriptions = "api/subscriptions";

    /// <summary>
    /// This is not a route but the name of the API client, kept beside the paths.
    /// </summary>
    public const string HttpClientName = "POS.Api";
}
