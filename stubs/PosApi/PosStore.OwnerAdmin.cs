// Stands in for the POS API (the real server is not in this project): workspace experience, outlets, currency,
// tax profile, tax rules, approval rules and the client list with its figures taken from the store.
using System.Globalization;
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    private static readonly string[] FoodProfiles = ["RESTAURANT_CAFE", "BAKERY"];
    private readonly Dictionary<int, string> _currencyCodes = [];

    public List<TaxRuleDto> TaxRules { get; } = [];
    public List<ApprovalRuleDto> ApprovalRules { get; } = [];

    public WorkspaceExperienceDto Experience(StoreUser user)
    {
        var client = Client(user);
        var food = FoodProfiles.Contains(client.BusinessProfileCode, StringComparer.OrdinalIgnoreCase);
        var outletIds = Outlets.Where(o => o.ClientTenantId == client.Id).Select(o => o.Id).ToHashSet();
        return new WorkspaceExperienceDto
        {
            ClientTenantId = client.Id, BusinessProfileCode = client.BusinessProfileCode, PreferredPosExperience = food ? "Food" : "Retail",
            CanUseFoodPos = food, CanUseRetailPos = true, EnabledFeatureCodes = client.EnabledFeatureCodes.ToList(),
            ConfiguredInvoiceSeriesOutletIds = Series.Where(s => s.Id > 0 && s.IsActive && outletIds.Contains(s.OutletId)).Select(s => s.OutletId).ToList()
        };
    }

    public List<OutletDto> OutletList(StoreUser user)
    {
        var outlets = OutletsOf(user);
        foreach (var outlet in outlets) OutletFigures(outlet);
        return outlets;
    }

    public CurrencySettingsDto Currency(StoreUser user)
    {
        var code = _currencyCodes.GetValueOrDefault(Client(user).Id, "INR");
        return CurrencyOf(code) ?? new CurrencySettingsDto { CurrencyCode = code, CurrencySymbol = code, CurrencyName = code };
    }

    public CurrencySettingsDto SaveCurrency(StoreUser user, CurrencySettingsUpsertDto request)
    {
        var currency = CurrencyOf(request.CurrencyCode) ?? throw new ApiProblemException($"{request.CurrencyCode} is not a known currency code.");
        _currencyCodes[Client(user).Id] = currency.CurrencyCode;
        return currency;
    }

    private static CurrencySettingsDto? CurrencyOf(string? code)
        => CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new RegionInfo(c.Name))
            .Where(r => r.ISOCurrencySymbol.Equals(code?.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => r.CurrencySymbol.Length)
            .Select(r => new CurrencySettingsDto { CurrencyCode = r.ISOCurrencySymbol, CurrencySymbol = r.CurrencySymbol, CurrencyName = r.CurrencyEnglishName })
            .FirstOrDefault();

    public ClientTaxProfileDto TaxProfile(StoreUser user, int? clientTenantId)
    {
        var client = Client(user, clientTenantId);
        return new ClientTaxProfileDto { ClientName = client.Name, LegalName = client.LegalName, Gstin = client.Gstin, State = client.State, IsGstRegistered = client.IsGstRegistered };
    }

    public List<TaxRuleDto> TaxRulesOf(StoreUser user, int? clientTenantId)
    {
        var products = Scoped(Products, user, clientTenantId).ToList();
        return Scoped(TaxRules, user, clientTenantId).OrderByDescending(r => r.IsDefault).ThenBy(r => r.GstPercent).ThenBy(r => r.Name).Select(rule =>
        {
            rule.ProductCount = products.Count(p => p.TaxRate == rule.GstPercent && p.CessRate == rule.CessPercent && p.GstType.Equals(rule.GstType, StringComparison.OrdinalIgnoreCase));
            return rule;
        }).ToList();
    }

    public TaxRuleDto SaveTaxRule(StoreUser user, TaxRuleUpsertDto request)
    {
        if (string.IsNullOrWhiteSpace(request.Name)) throw new ApiProblemException("Tax rule name is required.");
        if (request.GstPercent is < 0 or > 100 || request.CessPercent is < 0 or > 100) throw new ApiProblemException("GST and cess must be between 0 and 100 percent.");
        var rule = request.Id == 0 ? Own(new TaxRuleDto { Id = NextId<TaxRuleDto>() }, TenantOf(user)) : Find(TaxRules, user, r => r.Id == request.Id, $"Tax rule {request.Id}");
        if (request.IsDefault)
        {
            foreach (var other in Scoped(TaxRules, user)) other.IsDefault = false;
        }

        rule.Name = request.Name.Trim();
        rule.GstType = request.GstType;
        rule.GstPercent = request.GstPercent;
        rule.CessPercent = request.CessPercent;
        rule.IsDefault = request.IsDefault;
        rule.IsActive = request.IsActive;
        rule.UpdatedAt = DateTime.UtcNow;
        if (request.Id == 0) TaxRules.Add(rule);
        return TaxRulesOf(user, null).First(r => r.Id == rule.Id);
    }

    public void DeleteTaxRule(StoreUser user, int id) => TaxRules.Remove(Find(TaxRules, user, r => r.Id == id, $"Tax rule {id}"));

    public List<ApprovalRuleDto> ApprovalRulesOf(StoreUser user)
        => Scoped(ApprovalRules, user).OrderBy(r => r.OutletId).ThenBy(r => r.ActionCode).ToList();

    public ApprovalRuleDto SaveApprovalRule(StoreUser user, ApprovalRuleUpsertDto request)
    {
        var actionCode = request.ActionCode.Trim().ToUpperInvariant();
        if (actionCode.Length == 0) throw new ApiProblemException("Choose the action that needs approval.");
        var outletId = request.OutletId is > 0 ? Outlet(user, request.OutletId).Id : (int?)null;
        var role = Roles.FirstOrDefault(r => r.IsActive && Sees(user, r.ClientTenantId) && r.Code.Equals(request.ApproverRoleCode.Trim(), StringComparison.OrdinalIgnoreCase))
                   ?? throw new ApiProblemException($"Approver role {request.ApproverRoleCode} was not found.");
        var rule = request.Id > 0
            ? Find(ApprovalRules, user, r => r.Id == request.Id, $"Approval rule {request.Id}")
            : Scoped(ApprovalRules, user).FirstOrDefault(r => r.OutletId == outletId && r.ActionCode == actionCode);
        if (rule is null) ApprovalRules.Add(rule = Own(new ApprovalRuleDto { Id = NextId<ApprovalRuleDto>() }, TenantOf(user)));
        rule.OutletId = outletId;
        rule.ActionCode = actionCode;
        rule.ActionName = ActionName(actionCode);
        rule.ApproverRoleCode = role.Code;
        rule.ApproverRoleName = role.Name;
        rule.IsActive = request.IsActive;
        return rule;
    }

    public static string ActionName(string code)
        => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(code.Trim().Replace('_', ' ').Replace('.', ' ').ToLowerInvariant());

    public List<ClientTenantDto> ClientList(StoreUser user)
        => Clients.Where(c => Sees(user, c.Id)).OrderBy(c => c.Name).Select(client =>
        {
            var outlets = Outlets.Where(o => o.ClientTenantId == client.Id).ToList();
            var users = Users.Where(u => u.ClientTenantId == client.Id && u.Id != client.OwnerAuthUserId).ToList();
            var products = Products.Where(p => p.ClientTenantId == client.Id && p.IsActive).ToList();
            var invoice = Invoices.Where(r => outlets.Any(o => o.Id == r.Invoice.OutletId)).MaxBy(r => r.Invoice.InvoiceDate)?.Invoice;
            var owner = Users.FirstOrDefault(u => u.Id == client.OwnerAuthUserId);
            client.OwnerIsActive = owner?.IsActive ?? false;
            client.OwnerLastLoginAt = owner?.LastLoginAt;
            client.OutletCount = outlets.Count;
            client.ActiveOutletCount = outlets.Count(o => o.IsActive);
            client.StaffUserCount = users.Count;
            client.ActiveStaffUserCount = users.Count(u => u.IsActive);
            client.FirstStaffUserCreatedAt = users.Select(u => (DateTime?)u.CreatedAt).Min();
            client.ActiveCategoryCount = Scoped(Categories, user, client.Id).Count(c => c.IsActive);
            client.ActiveProductCount = products.Count;
            client.PricedProductCount = products.Count(p => p.SellingPrice > 0);
            client.HsnMappedProductCount = products.Count(p => p.HsnCode.Length > 0);
            client.UomConfiguredProductCount = products.Count(p => p.Uom.Length > 0);
            client.CostedProductCount = products.Count(p => p.PurchasePrice > 0);
            client.ReorderConfiguredProductCount = products.Count(p => p.ReorderLevel > 0);
            client.CommissionProductCount = products.Count(p => p.SalesCommissionPercent > 0);
            client.StockedProductCount = products.Count(p => p.StockQuantity > 0);
            client.VariantProductCount = products.Count(p => p.Variants.Count > 0);
            client.ActiveCustomerCount = Scoped(Customers, user, client.Id).Count(c => c.IsActive);
            client.CompletedGrnCount = Grns.Count(g => g.Status == "Completed" && outlets.Any(o => o.Id == g.OutletId));
            client.OperatingExpenseCount = OperatingExpenses.Count(e => outlets.Any(o => o.Id == e.OutletId));
            client.PrintRouteCount = PrintRoutes.Count(r => outlets.Any(o => o.Id == r.OutletId));
            client.OnlinePrintBridgeCount = outlets.Count(o => OnlineBridge(o.Id) is not null);
            client.LatestInvoiceTotal = invoice?.GrandTotal;
            client.LatestInvoiceNumber = invoice?.InvoiceNumber ?? string.Empty;
            client.LatestInvoiceOutletName = invoice?.OutletName ?? string.Empty;
            client.LatestInvoiceAt = invoice?.InvoiceDate;
            ClientActivity(client, outlets);
            return client;
        }).ToList();
}
