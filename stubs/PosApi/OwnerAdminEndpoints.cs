// Stands in for the POS API (the real server is not in this project): workspace experience, owner-admin outlets,
// currency settings, tax profile, tax rules, approval rules and the super-admin client list.
using POS.Shared.Dtos;

namespace PosApi;

public static class OwnerAdminEndpoints
{
    public static void MapOwnerAdminEndpoints(this WebApplication app)
    {
        app.MapGet("api/workspace/experience", (HttpContext http, PosStore store) => store.Experience(http.CurrentUser()));
        app.MapGet("api/super-admin/clients", (HttpContext http, PosStore store) => store.ClientList(http.CurrentUser()));

        var admin = app.MapGroup("api/owner-admin");
        admin.MapGet("outlets", (HttpContext http, PosStore store) => store.OutletList(http.CurrentUser()));
        admin.MapGet("settings/currency", (HttpContext http, PosStore store) => store.Currency(http.CurrentUser()));
        admin.MapPost("settings/currency", (CurrencySettingsUpsertDto request, HttpContext http, PosStore store) => store.SaveCurrency(http.CurrentUser(), request));
        admin.MapGet("settings/tax-profile", (int? clientTenantId, HttpContext http, PosStore store) => store.TaxProfile(http.CurrentUser(), clientTenantId));
        admin.MapGet("settings/tax-rules", (int? clientTenantId, HttpContext http, PosStore store) => store.TaxRulesOf(http.CurrentUser(), clientTenantId));
        admin.MapPost("settings/tax-rules", (TaxRuleUpsertDto request, HttpContext http, PosStore store) => store.SaveTaxRule(http.CurrentUser(), request));
        admin.MapDelete("settings/tax-rules/{id:int}", (int id, HttpContext http, PosStore store) =>
        {
            store.DeleteTaxRule(http.CurrentUser(), id);
            return Results.NoContent();
        });
        admin.MapGet("approval-rules", (HttpContext http, PosStore store) => store.ApprovalRulesOf(http.CurrentUser()));
        admin.MapPost("approval-rules", (ApprovalRuleUpsertDto request, HttpContext http, PosStore store) => store.SaveApprovalRule(http.CurrentUser(), request));
    }
}
