// Stands in for the POS API (the real server is not in this project): the owner-admin calls beyond those in
// OwnerAdminEndpoints — dashboard, locations, outlet save and captain sync code, dining tables, menus and assignments,
// credit policy, discount coupons and the coupon quote, invoice series, receipt template, print routes, permissions,
// roles, staff users, approval validation, approval OTPs and the approval audit — and the workspace dashboard summary.
using POS.Shared.Dtos;

namespace PosApi;

public static class AdminEndpoints
{
    public static void MapAdminEndpoints(this WebApplication app)
    {
        app.MapGet("api/dashboard", (HttpContext http, PosStore store) => store.DashboardSummary(http.CurrentUser()));

        var admin = app.MapGroup("api/owner-admin");
        admin.MapGet("dashboard", (HttpContext http, PosStore store) => store.OwnerDashboard(http.CurrentUser()));
        admin.MapGet("locations/countries", (PosStore store) => store.Countries());
        admin.MapGet("locations/states", (string countryCode, HttpContext http, PosStore store) => store.States(http.CurrentUser(), countryCode));
        admin.MapGet("locations/cities", (string stateCode, HttpContext http, PosStore store) => store.Cities(http.CurrentUser(), stateCode));
        admin.MapPost("outlets", (OutletUpsertDto request, HttpContext http, PosStore store) => store.SaveOutlet(http.CurrentUser(), request));
        admin.MapPost("outlets/{outletId:int}/captain-sync-code", (int outletId, HttpContext http, PosStore store) => store.RegenerateSyncCode(http.CurrentUser(), outletId));
        admin.MapGet("outlets/{outletId:int}/tables", (int outletId, HttpContext http, PosStore store) => store.AdminTables(http.CurrentUser(), outletId));
        admin.MapPost("tables", (DiningTableUpsertDto request, HttpContext http, PosStore store) => store.SaveTable(http.CurrentUser(), request));
        admin.MapDelete("tables/{id:int}", (int id, HttpContext http, PosStore store) => Done(() => store.DeleteTable(http.CurrentUser(), id)));
        admin.MapGet("outlets/{outletId:int}/menus", (int outletId, HttpContext http, PosStore store) => store.MenusOf(http.CurrentUser(), outletId));
        admin.MapPost("menus", (MenuUpsertDto request, HttpContext http, PosStore store) => store.SaveMenu(http.CurrentUser(), request));
        admin.MapDelete("menus/{id:int}", (int id, HttpContext http, PosStore store) => Done(() => store.DeleteMenu(http.CurrentUser(), id)));
        admin.MapGet("menus/{menuId:int}/assignments", (int menuId, HttpContext http, PosStore store) => store.MenuAssignments(http.CurrentUser(), menuId));
        admin.MapPost("menus/assignments", (MenuAssignmentUpsertDto request, HttpContext http, PosStore store) => store.SaveMenuAssignments(http.CurrentUser(), request));
        admin.MapGet("settings/credit-policy", (HttpContext http, PosStore store) => store.CreditPolicy(http.CurrentUser()));
        admin.MapPost("settings/credit-policy", (CreditPolicySettingsDto request, HttpContext http, PosStore store) => store.SaveCreditPolicy(http.CurrentUser(), request));
        admin.MapGet("discount-coupons", (bool? activeOnly, int? outletId, HttpContext http, PosStore store) => store.CouponsOf(http.CurrentUser(), activeOnly ?? false, outletId));
        admin.MapPost("discount-coupons", (DiscountCouponUpsertDto request, HttpContext http, PosStore store) => store.SaveCoupon(http.CurrentUser(), request));
        admin.MapDelete("discount-coupons/{id:int}", (int id, HttpContext http, PosStore store) => Done(() => store.DeleteCoupon(http.CurrentUser(), id)));
        admin.MapPost("discount-coupons/quote", (bool? bestOffer, CouponRedemptionQuoteDto request, HttpContext http, PosStore store)
            => JsonOrNull(store.QuoteCoupon(http.CurrentUser(), request, bestOffer ?? false)));
        admin.MapGet("settings/invoice-series", (HttpContext http, PosStore store) => store.SeriesList(http.CurrentUser()));
        admin.MapPost("settings/invoice-series", (InvoiceSeriesSettingsUpsertDto request, HttpContext http, PosStore store) => store.SaveSeries(http.CurrentUser(), request));
        admin.MapGet("settings/receipt-template", (HttpContext http, PosStore store) => store.ReceiptTemplate(http.CurrentUser()));
        admin.MapPost("settings/receipt-template", (ReceiptTemplateSettingsDto request, HttpContext http, PosStore store) => store.SaveReceiptTemplate(http.CurrentUser(), request));
        admin.MapGet("print-routes", (int? outletId, HttpContext http, PosStore store) => store.PrintRoutesOf(http.CurrentUser(), outletId));
        admin.MapGet("print-routes/installed-printers", (HttpContext http, PosStore store) => store.InstalledPrinters(http.CurrentUser()));
        admin.MapGet("print-routes/resolve", (int? outletId, string printType, HttpContext http, PosStore store)
            => JsonOrNull(store.ResolvePrintRoute(http.CurrentUser(), outletId, printType)));
        admin.MapPost("print-routes", (PrintRouteUpsertDto request, HttpContext http, PosStore store) => store.SavePrintRoute(http.CurrentUser(), request));
        admin.MapDelete("print-routes/{id:int}", (int id, HttpContext http, PosStore store) => Done(() => store.DeletePrintRoute(http.CurrentUser(), id)));
        admin.MapGet("permissions", (HttpContext http, PosStore store) => store.Permissions(http.CurrentUser()));
        admin.MapGet("roles", (HttpContext http, PosStore store) => store.RolesOf(http.CurrentUser()));
        admin.MapPost("roles", (RoleUpsertDto request, HttpContext http, PosStore store) => store.SaveRole(http.CurrentUser(), request));
        admin.MapGet("staff-users", (HttpContext http, PosStore store) => store.StaffUsersOf(http.CurrentUser()));
        admin.MapPost("staff-users", (StaffUserUpsertDto request, HttpContext http, PosStore store) => store.SaveStaffUser(http.CurrentUser(), request));
        admin.MapDelete("staff-users/{id:int}", (int id, HttpContext http, PosStore store) => Done(() => store.DeleteStaffUser(http.CurrentUser(), id)));
        admin.MapPost("approval-rules/validate", (ApprovalValidationRequestDto request, HttpContext http, PosStore store) => store.ValidateApproval(http.CurrentUser(), request));
        admin.MapPost("approval-otp", (ApprovalOtpCreateDto request, HttpContext http, PosStore store) => store.CreateApprovalOtp(http.CurrentUser(), request));
        admin.MapPost("approval-otp/validate", (ApprovalOtpValidateDto request, HttpContext http, PosStore store) => store.ValidateApprovalOtp(http.CurrentUser(), request));
        admin.MapGet("approval-otp/pending", (HttpContext http, PosStore store) => store.PendingApprovalOtps(http.CurrentUser()));
        admin.MapGet("approval-audit", (int? take, int? outletId, string? actionCode, bool? isApproved, DateTime? fromDate, DateTime? toDate, HttpContext http, PosStore store)
            => store.ApprovalAuditOf(http.CurrentUser(), take ?? 100, outletId, actionCode, isApproved, fromDate, toDate));
    }

    private static IResult JsonOrNull(object? value) => value is null ? Results.Text("null", "application/json") : Results.Json(value);

    public static IResult Done(Action action)
    {
        action();
        return Results.NoContent();
    }
}
