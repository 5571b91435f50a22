// Stands in for the POS API (the real server is not in this project): the owner and workspace dashboards, locations
// (countries from the system's region list; states and cities from the stored clients and outlets), outlet save and
// captain sync code, dining tables, menus and their assignments, credit policy, invoice series, receipt template,
// print routes, the printers that print bridges reported, and the figures the outlet and client lists show of them.
using System.Globalization;
using System.Text.Json;
using POS.Shared.Dtos;

namespace PosApi;

public partial class PosStore
{
    private static readonly string[] ResetFrequencies = ["Never", "Daily", "Monthly", "Yearly"];
    private readonly Dictionary<int, CreditPolicySettingsDto> _creditPolicies = [];
    private readonly Dictionary<int, ReceiptTemplateSettingsDto> _receiptTemplates = [];
    private readonly Dictionary<int, MenuAssignmentUpsertDto> _menuAssignments = [];

    public List<AdminMenuDto> Menus { get; } = [];

    public static T Copy<T>(object source) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source, source.GetType()))!;

    public static void Replace<T>(List<T> items, T? old, T item) where T : class
    {
        if (old is null) items.Add(item);
        else items[items.IndexOf(old)] = item;
    }

    private HashSet<int> OutletIdsOf(StoreUser user) => OutletsOf(user).Select(o => o.Id).ToHashSet();

    private static string ModeKey(string mode) => new string(mode.Where(char.IsLetter).ToArray()).ToLowerInvariant();

    public OwnerDashboardDto OwnerDashboard(StoreUser user)
    {
        var today = DateTime.UtcNow.Date;
        var sales = InvoicesOf(user).Select(r => r.Invoice).Where(i => !i.IsSalesReturn).ToList();
        var todays = sales.Where(i => i.InvoiceDate >= today).ToList();
        List<InvoiceDetailDto> Mode(string key) => todays.Where(i => ModeKey(i.ServiceMode) == key).ToList();
        var tables = TablesOf(user);
        return new OwnerDashboardDto
        {
            TotalSales = todays.Sum(i => i.GrandTotal), TotalOrders = todays.Count,
            DineInSales = Mode("dinein").Sum(i => i.GrandTotal), DineInOrders = Mode("dinein").Count,
            DeliverySales = Mode("delivery").Sum(i => i.GrandTotal), DeliveryOrders = Mode("delivery").Count,
            TakeAwaySales = Mode("takeaway").Sum(i => i.GrandTotal), TakeAwayOrders = Mode("takeaway").Count,
            ActiveOutlets = OutletsOf(user).Count(o => o.IsActive), ActiveTables = tables.Count, RunningTables = tables.Count(t => t.ActiveOrderId is not null),
            Taxes = todays.Sum(i => i.Tax), Discounts = todays.Sum(i => i.Discount),
            Trends = Enumerable.Range(-6, 7).Select(offset => today.AddDays(offset)).Select(day =>
            {
                var bills = sales.Where(i => i.InvoiceDate.Date == day).ToList();
                var revenue = bills.Sum(i => i.GrandTotal);
                return new OwnerDashboardTrendDto
                {
                    Date = day, Label = day.ToString("ddd dd MMM"), Revenue = revenue, Bills = bills.Count,
                    AverageBasket = bills.Count == 0 ? 0 : Math.Round(revenue / bills.Count, 2)
                };
            }).ToList()
        };
    }

    public DashboardSummaryDto DashboardSummary(StoreUser user)
    {
        var invoices = InvoicesOf(user).Select(r => r.Invoice).ToList();
        return new DashboardSummaryDto
        {
            TotalSales = invoices.Sum(i => i.IsSalesReturn ? -i.GrandTotal : i.GrandTotal), TotalOrders = invoices.Count(i => !i.IsSalesReturn),
            TotalCustomers = Scoped(Customers, user).Count(c => c.IsActive), LowStockCount = InventoryOverview(user).LowStockCount
        };
    }

    private static IEnumerable<RegionInfo> Regions()
        => CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new RegionInfo(c.Name)).DistinctBy(r => r.TwoLetterISORegionName);

    private static string LocationCode(string name) => name.Trim().ToUpperInvariant().Replace(' ', '-');

    private IEnumerable<(string Country, string State, string City)> Places(StoreUser user)
        => Clients.Where(c => Sees(user, c.Id)).Select(c => (c.Country, c.State, c.City))
            .Concat(OutletsOf(user).Select(o => (o.Country, o.State, o.City)))
            .Where(p => p.State.Trim().Length > 0);

    public List<LocationCountryDto> Countries()
        => Regions().Select(r => new LocationCountryDto { Code = r.TwoLetterISORegionName, Name = r.EnglishName }).OrderBy(c => c.Name).ToList();

    public List<LocationStateDto> States(StoreUser user, string countryCode)
    {
        var country = Regions().FirstOrDefault(r => r.TwoLetterISORegionName.Equals(countryCode.Trim(), StringComparison.OrdinalIgnoreCase))
                      ?? throw new ApiProblemException($"{countryCode} is not a known country code.");
        return Places(user).Where(p => p.Country.Trim().Equals(country.EnglishName, StringComparison.OrdinalIgnoreCase) || p.Country.Trim().Equals(country.TwoLetterISORegionName, StringComparison.OrdinalIgnoreCase))
            .Select(p => p.State.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
            .Select(name => new LocationStateDto { Code = LocationCode(name), Name = name, CountryCode = country.TwoLetterISORegionName }).ToList();
    }

    public List<LocationCityDto> Cities(StoreUser user, string stateCode)
        => Places(user).Where(p => LocationCode(p.State) == stateCode.Trim().ToUpperInvariant() && p.City.Trim().Length > 0)
            .Select(p => p.City.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
            .Select(name => new LocationCityDto { Code = LocationCode(name), Name = name, StateCode = stateCode.Trim().ToUpperInvariant() }).ToList();

    private OutletDto OutletFigures(OutletDto outlet)
    {
        var menus = Menus.Where(m => m.OutletId == outlet.Id).OrderBy(m => m.Name).ToList();
        var live = menus.Where(m => m.IsActive && _menuAssignments.TryGetValue(m.Id, out var a) && a.CategoryIds.Count + a.ProductIds.Count > 0).ToList();
        var conflicts = live.GroupBy(m => m.ServiceMode, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        outlet.TableCount = DiningTables.Count(t => t.OutletId == outlet.Id && t.IsActive);
        outlet.MenuCount = menus.Count;
        outlet.ActiveMenuCount = menus.Count(m => m.IsActive);
        outlet.MenuPreviewCsv = string.Join(", ", menus.Select(m => m.Name).Take(3));
        outlet.LiveMenuCount = live.Count;
        outlet.LiveMenuPreviewCsv = string.Join(", ", live.Select(m => m.Name).Take(3));
        outlet.LiveServiceModesCsv = string.Join(", ", live.Select(m => m.ServiceMode).Distinct(StringComparer.OrdinalIgnoreCase));
        outlet.LiveConflictCount = conflicts.Count;
        outlet.LiveConflictModesCsv = string.Join(", ", conflicts);
        return outlet;
    }

    public OutletDto SaveOutlet(StoreUser user, OutletUpsertDto request)
    {
        var code = request.Code.Trim().ToUpperInvariant();
        if (code.Length == 0 || request.Name.Trim().Length == 0) throw new ApiProblemException("Outlet code and name are required.");
        var old = request.Id > 0 ? Outlet(user, request.Id) : null;
        var outlet = Copy<OutletDto>(request);
        outlet.Id = old?.Id ?? NextId<OutletDto>();
        outlet.ClientTenantId = old?.ClientTenantId ?? Client(user, request.ClientTenantId).Id;
        outlet.CaptainSyncCode = old?.CaptainSyncCode ?? NewSyncCode();
        outlet.Code = code;
        outlet.Name = request.Name.Trim();
        if (Outlets.Any(o => o.Id != outlet.Id && o.ClientTenantId == outlet.ClientTenantId && o.Code == code))
        {
            throw new ApiProblemException($"Outlet code {code} is already in use.");
        }

        Replace(Outlets, old, outlet);
        return OutletFigures(outlet);
    }

    public OutletDto RegenerateSyncCode(StoreUser user, int outletId)
    {
        var outlet = Outlet(user, outletId);
        outlet.CaptainSyncCode = NewSyncCode();
        return OutletFigures(outlet);
    }

    private AdminDiningTableDto AdminTable(StoreUser user, int id)
        => DiningTables.FirstOrDefault(t => t.Id == id && OutletIdsOf(user).Contains(t.OutletId)) ?? throw new ApiProblemException($"Table {id} was not found.", 404, "Not found");

    public List<AdminDiningTableDto> AdminTables(StoreUser user, int outletId)
    {
        var outlet = Outlet(user, outletId);
        return DiningTables.Where(t => t.OutletId == outlet.Id).OrderBy(t => t.Section).ThenBy(t => t.Code).ToList();
    }

    public AdminDiningTableDto SaveTable(StoreUser user, DiningTableUpsertDto request)
    {
        var code = request.Code.Trim();
        if (code.Length == 0) throw new ApiProblemException("Table code is required.");
        var outlet = Outlet(user, request.OutletId);
        var table = request.Id > 0 ? AdminTable(user, request.Id) : new AdminDiningTableDto { Id = NextId<AdminDiningTableDto>() };
        if (DiningTables.Any(t => t.Id != table.Id && t.OutletId == outlet.Id && t.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ApiProblemException($"Table {code} already exists at {outlet.Name}.");
        }

        table.OutletId = outlet.Id;
        table.Code = code;
        table.Section = request.Section.Trim();
        table.IsActive = request.IsActive;
        if (request.Id == 0) DiningTables.Add(table);
        return table;
    }

    public void DeleteTable(StoreUser user, int id)
    {
        var table = AdminTable(user, id);
        if (TableOrders.Any(o => o.DiningTableId == id)) throw new ApiProblemException($"Table {table.Code} has a running order; close it first.");
        DiningTables.Remove(table);
    }

    private AdminMenuDto AdminMenu(StoreUser user, int id)
        => Menus.FirstOrDefault(m => m.Id == id && OutletIdsOf(user).Contains(m.OutletId)) ?? throw new ApiProblemException($"Menu {id} was not found.", 404, "Not found");

    public List<AdminMenuDto> MenusOf(StoreUser user, int outletId)
    {
        var outlet = Outlet(user, outletId);
        return Menus.Where(m => m.OutletId == outlet.Id).OrderBy(m => m.ServiceMode).ThenBy(m => m.Name).ToList();
    }

    public AdminMenuDto SaveMenu(StoreUser user, MenuUpsertDto request)
    {
        if (request.Name.Trim().Length == 0) throw new ApiProblemException("Menu name is required.");
        var outlet = Outlet(user, request.OutletId);
        var menu = request.Id > 0 ? AdminMenu(user, request.Id) : new AdminMenuDto { Id = NextId<AdminMenuDto>() };
        menu.OutletId = outlet.Id;
        menu.Name = request.Name.Trim();
        menu.ServiceMode = request.ServiceMode.Trim();
        menu.IsActive = request.IsActive;
        if (request.Id == 0) Menus.Add(menu);
        return menu;
    }

    public void DeleteMenu(StoreUser user, int id)
    {
        Menus.Remove(AdminMenu(user, id));
        _menuAssignments.Remove(id);
    }

    public MenuAssignmentsDto MenuAssignments(StoreUser user, int menuId)
    {
        var menu = AdminMenu(user, menuId);
        var assigned = _menuAssignments.GetValueOrDefault(menuId) ?? new MenuAssignmentUpsertDto();
        var tenantId = Outlets.First(o => o.Id == menu.OutletId).ClientTenantId;
        return new MenuAssignmentsDto
        {
            Categories = Scoped(Categories, user, tenantId).Where(c => c.OutletId is null || c.OutletId == menu.OutletId).OrderBy(c => c.Name)
                .Select(c => new MenuCategoryAssignmentDto { CategoryId = c.Id, CategoryName = c.Name, IsAssigned = assigned.CategoryIds.Contains(c.Id) }).ToList(),
            Products = Scoped(Products, user, tenantId).Where(p => p.OutletId is null || p.OutletId == menu.OutletId).OrderBy(p => p.Name)
                .Select(p => new MenuProductAssignmentDto { ProductId = p.Id, ProductName = p.Name, CategoryName = p.CategoryName, IsAssigned = assigned.ProductIds.Contains(p.Id) }).ToList()
        };
    }

    public MenuAssignmentsDto SaveMenuAssignments(StoreUser user, MenuAssignmentUpsertDto request)
    {
        var menu = AdminMenu(user, request.MenuId);
        _menuAssignments[menu.Id] = new MenuAssignmentUpsertDto
        {
            MenuId = menu.Id,
            CategoryIds = request.CategoryIds.Distinct().Select(id => Find(Categories, user, c => c.Id == id, $"Category {id}").Id).ToList(),
            ProductIds = request.ProductIds.Distinct().Select(id => Find(Products, user, p => p.Id == id, $"Product {id}").Id).ToList()
        };
        return MenuAssignments(user, menu.Id);
    }

    private bool OnMenu(MenuAssignmentUpsertDto assigned, ProductDto product)
    {
        var seen = new HashSet<int>();
        for (var category = Categories.FirstOrDefault(c => c.Id == product.CategoryId); category is not null && seen.Add(category.Id);
             category = Categories.FirstOrDefault(c => c.Id == category.ParentCategoryId))
        {
            if (assigned.CategoryIds.Contains(category.Id)) return true;
        }

        return assigned.ProductIds.Contains(product.Id);
    }

    public CreditPolicySettingsDto CreditPolicy(StoreUser user) => _creditPolicies.GetValueOrDefault(Client(user).Id) ?? new CreditPolicySettingsDto();

    public CreditPolicySettingsDto SaveCreditPolicy(StoreUser user, CreditPolicySettingsDto request)
    {
        if (request.MaxCreditAmount < 0) throw new ApiProblemException("The credit limit cannot be negative.");
        return _creditPolicies[Client(user).Id] = Copy<CreditPolicySettingsDto>(request);
    }

    private static InvoiceSeriesSettingsDto SeriesView(InvoiceSeriesSettingsDto series)
    {
        var now = DateTime.UtcNow;
        series.InvoicePreview = SeriesToken(series.InvoicePrefix, series.InvoiceDateToken, series.NextInvoiceNumber, series.InvoicePadding, now);
        series.KotPreview = SeriesToken(series.KotPrefix, series.KotDateToken, series.NextKotNumber, series.KotPadding, now);
        return series;
    }

    public List<InvoiceSeriesSettingsDto> SeriesList(StoreUser user) => OutletsOf(user).Select(o => SeriesView(SeriesOf(o))).ToList();

    public InvoiceSeriesSettingsDto SaveSeries(StoreUser user, InvoiceSeriesSettingsUpsertDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        if (request.NextInvoiceNumber < 1 || request.NextKotNumber < 1) throw new ApiProblemException("Next numbers start at 1.");
        if (request.InvoicePadding is < 1 or > 12 || request.KotPadding is < 1 or > 12) throw new ApiProblemException("Padding is between 1 and 12 digits.");
        var frequency = ResetFrequencies.FirstOrDefault(f => f.Equals(request.ResetFrequency.Trim(), StringComparison.OrdinalIgnoreCase))
                        ?? throw new ApiProblemException($"Reset frequency is one of {string.Join(", ", ResetFrequencies)}.");
        try
        {
            _ = DateTime.UtcNow.ToString(request.InvoiceDateToken.Trim()) + DateTime.UtcNow.ToString(request.KotDateToken.Trim());
        }
        catch (FormatException)
        {
            throw new ApiProblemException("The date token is not a valid date format, e.g. yyyyMM.");
        }

        var series = SeriesOf(outlet);
        if (series.Id == 0) series.Id = NextId<InvoiceSeriesSettingsDto>();
        series.InvoicePrefix = request.InvoicePrefix.Trim();
        series.InvoiceDateToken = request.InvoiceDateToken.Trim();
        series.NextInvoiceNumber = request.NextInvoiceNumber;
        series.InvoicePadding = request.InvoicePadding;
        series.KotPrefix = request.KotPrefix.Trim();
        series.KotDateToken = request.KotDateToken.Trim();
        series.NextKotNumber = request.NextKotNumber;
        series.KotPadding = request.KotPadding;
        series.ResetFrequency = frequency;
        series.IsActive = request.IsActive;
        return SeriesView(series);
    }

    public ReceiptTemplateSettingsDto ReceiptTemplate(StoreUser user)
    {
        var client = Client(user);
        return _receiptTemplates.GetValueOrDefault(client.Id) ?? new ReceiptTemplateSettingsDto
        {
            BusinessName = client.LegalName.Length > 0 ? client.LegalName : client.Name, PhoneNumber = client.ContactPhone, TaxNumber = client.Gstin,
            AddressLine1 = string.Join(", ", new[] { client.City, client.State }.Where(part => part.Length > 0))
        };
    }

    public ReceiptTemplateSettingsDto SaveReceiptTemplate(StoreUser user, ReceiptTemplateSettingsDto request)
    {
        if (request.BusinessName.Trim().Length == 0) throw new ApiProblemException("The business name is required on the receipt.");
        return _receiptTemplates[Client(user).Id] = Copy<ReceiptTemplateSettingsDto>(request);
    }

    public List<PrintRouteDto> PrintRoutesOf(StoreUser user, int? outletId)
    {
        var outletIds = OutletIdsOf(user);
        return Scoped(PrintRoutes, user)
            .Where(r => (r.OutletId is null || outletIds.Contains(r.OutletId.Value)) && (outletId is null || r.OutletId is null || r.OutletId == outletId))
            .OrderBy(r => r.OutletId).ThenBy(r => r.PrintType).ThenBy(r => r.RouteName).ToList();
    }

    public PrintRouteDto SavePrintRoute(StoreUser user, PrintRouteUpsertDto request)
    {
        if (request.PrintType.Trim().Length == 0) throw new ApiProblemException("Choose the print type.");
        if (request.Copies is < 1 or > 10) throw new ApiProblemException("Copies are between 1 and 10.");
        var outlet = request.OutletId is > 0 ? Outlet(user, request.OutletId) : null;
        var old = request.Id > 0 ? Find(PrintRoutes, user, r => r.Id == request.Id, $"Print route {request.Id}") : null;
        var route = Own(Copy<PrintRouteDto>(request), TenantOf(user));
        route.Id = old?.Id ?? NextId<PrintRouteDto>();
        route.OutletId = outlet?.Id;
        route.OutletName = outlet?.Name ?? "All outlets";
        route.PrintType = request.PrintType.Trim();
        route.ServiceMode = request.ServiceMode.Trim().Length > 0 ? request.ServiceMode.Trim() : "All";
        route.RouteName = request.RouteName.Trim().Length > 0 ? request.RouteName.Trim() : $"{route.PrintType} - {route.OutletName}";
        if (route.IsDefault)
        {
            foreach (var other in Scoped(PrintRoutes, user).Where(r => r.OutletId == route.OutletId && r.PrintType.Equals(route.PrintType, StringComparison.OrdinalIgnoreCase))) other.IsDefault = false;
        }

        Replace(PrintRoutes, old, route);
        return route;
    }

    public void DeletePrintRoute(StoreUser user, int id) => PrintRoutes.Remove(Find(PrintRoutes, user, r => r.Id == id, $"Print route {id}"));

    public PrintRouteDto? ResolvePrintRoute(StoreUser user, int? outletId, string printType) => ResolvePrintRoute(Outlet(user, outletId).Id, printType.Trim());

    public List<InstalledPrinterDto> InstalledPrinters(StoreUser user)
    {
        var outletIds = OutletIdsOf(user);
        var bridges = PrintBridges.Where(b => b.OutletId is { } id && outletIds.Contains(id)).ToList();
        return bridges.SelectMany(b => b.LocalPrinters).Select(name => name.Trim()).Where(name => name.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)
            .Select(name => new InstalledPrinterDto { Name = name, IsDefault = bridges.Any(b => b.DefaultPrinterName.Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) })
            .ToList();
    }

    private void ClientActivity(ClientTenantDto client, List<OutletDto> outlets)
    {
        var outletIds = outlets.Select(o => o.Id).ToHashSet();
        var menus = Menus.Where(m => outletIds.Contains(m.OutletId)).ToList();
        var grn = Grns.Where(g => outletIds.Contains(g.OutletId)).MaxBy(g => g.Id);
        var shift = Shifts.Where(s => outletIds.Contains(s.OutletId)).MaxBy(s => s.Id);
        var approval = ApprovalAudit.Where(a => outletIds.Contains(a.OutletId)).MaxBy(a => a.Id);
        client.MenuCount = menus.Count;
        client.ActiveMenuCount = menus.Count(m => m.IsActive);
        client.ActiveSupplierCount = Suppliers.Count(s => _owners.GetValueOrDefault(s) == client.Id);
        client.LatestGrnNumber = grn?.Detail.GrnNumber ?? string.Empty;
        client.LatestGrnOutletName = grn?.Detail.OutletName ?? string.Empty;
        client.LatestGrnStatus = grn?.Status ?? string.Empty;
        client.LatestGrnAt = grn?.Detail.GrnDate;
        client.LatestShiftNumber = shift?.ShiftNumber ?? string.Empty;
        client.LatestShiftOutletName = shift?.OutletName ?? string.Empty;
        client.LatestShiftStatus = shift?.Status ?? string.Empty;
        client.LatestShiftAt = shift?.ClosedAt ?? shift?.OpenedAt;
        client.LatestApprovalIsApproved = approval?.IsApproved;
        client.LatestApprovalActionName = approval?.ActionName ?? string.Empty;
        client.LatestApprovalOutletName = approval?.OutletName ?? string.Empty;
        client.LatestApprovalAt = approval?.CreatedAt;
    }
}
