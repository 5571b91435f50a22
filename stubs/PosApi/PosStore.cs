// Stands in for the POS API (the real server is not in this project): the in-memory store's core —
// client tenants, outlets, users, roles, sessions and id counters. Program holds Gate around every request,
// so the store's lists are only ever touched by one request at a time.
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using POS.Shared.Dtos;

namespace PosApi;

public sealed class SeedOptions
{
    public string ClientCode { get; set; } = "DEMO";
    public string ClientName { get; set; } = "Demo Client";
    public string LegalName { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public string OutletCode { get; set; } = "MAIN";
    public string OutletName { get; set; } = "Main Outlet";
    public string CaptainSyncCode { get; set; } = string.Empty;
    public string UserName { get; set; } = "owner";
    public string DisplayName { get; set; } = "Owner";
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string SuperAdminUserName { get; set; } = string.Empty;
    public string SuperAdminPassword { get; set; } = string.Empty;
}

public sealed class StoreUser
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? StaffUserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Pin { get; set; } = string.Empty;
    public string RoleCode { get; set; } = string.Empty;
    public string UserType { get; set; } = "Staff";
    public List<int> OutletIds { get; set; } = [];
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? LastLoginAt { get; set; }
}

public sealed class StoreRole
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<string> PermissionCodes { get; set; } = [];
    public bool IsActive { get; set; } = true;
}

public sealed class ApiProblemException(string detail, int status = StatusCodes.Status400BadRequest, string title = "Validation message")
    : Exception(detail)
{
    public int Status { get; } = status;
    public string Title { get; } = title;
}

public partial class PosStore
{
    private readonly Dictionary<Type, int> _ids = [];
    private readonly Dictionary<string, int> _sessions = new(StringComparer.Ordinal);
    private readonly Dictionary<(int, bool), string> _seriesPeriods = [];
    private readonly Dictionary<object, int?> _owners = new(ReferenceEqualityComparer.Instance);

    public SemaphoreSlim Gate { get; } = new(1, 1);
    public List<ClientTenantDto> Clients { get; } = [];
    public List<OutletDto> Outlets { get; } = [];
    public List<StoreUser> Users { get; } = [];
    public List<StoreRole> Roles { get; } = [];
    // Id 0: the outlet's default series, in use but not yet saved through the invoice-series settings.
    public List<InvoiceSeriesSettingsDto> Series { get; } = [];

    public PosStore(SeedOptions seed)
    {
        var now = DateTime.UtcNow;
        var client = new ClientTenantDto
        {
            Id = NextId<ClientTenantDto>(), Code = seed.ClientCode, Name = seed.ClientName, LegalName = seed.LegalName,
            Gstin = seed.Gstin, State = seed.State, City = seed.City, IsGstRegistered = !string.IsNullOrWhiteSpace(seed.Gstin),
            BusinessProfileCode = seed.BusinessProfileCode, ProvisioningStatus = "Active", IsActive = true,
            ContactName = seed.DisplayName, ContactPhone = seed.PhoneNumber, ContactEmail = seed.Email,
            TrialEndsAt = now.AddDays(14), CreatedAt = now
        };
        Clients.Add(client);
        Outlets.Add(new OutletDto
        {
            Id = NextId<OutletDto>(), Code = seed.OutletCode, Name = seed.OutletName, ClientTenantId = client.Id,
            CaptainSyncCode = string.IsNullOrWhiteSpace(seed.CaptainSyncCode) ? NewSyncCode() : seed.CaptainSyncCode.Trim().ToUpperInvariant(),
            State = seed.State, City = seed.City, IsActive = true
        });
        Roles.Add(new StoreRole { Id = NextId<StoreRole>(), ClientTenantId = client.Id, Code = "OWNER", Name = "Owner", PermissionCodes = ["*"] });
        var owner = new StoreUser
        {
            Id = NextId<StoreUser>(), ClientTenantId = client.Id, UserName = seed.UserName, DisplayName = seed.DisplayName,
            PhoneNumber = seed.PhoneNumber, Email = seed.Email, Password = seed.Password, RoleCode = "OWNER", UserType = "ClientOwner"
        };
        Users.Add(owner);
        client.OwnerAuthUserId = owner.Id;
        client.OwnerUserName = owner.UserName;
        client.OwnerDisplayName = owner.DisplayName;
        client.OwnerIsActive = true;
        client.OwnerLinkedAt = now;
        if (seed.SuperAdminPassword.Length > 0)
        {
            Roles.Add(new StoreRole { Id = NextId<StoreRole>(), Code = "SUPER_ADMIN", Name = "Platform administrator", PermissionCodes = ["*"] });
            Users.Add(new StoreUser
            {
                Id = NextId<StoreUser>(), UserName = seed.SuperAdminUserName, DisplayName = "Platform administrator", Password = seed.SuperAdminPassword,
                RoleCode = "SUPER_ADMIN", UserType = "SuperAdmin"
            });
        }
    }

    public int NextId<T>() => _ids[typeof(T)] = _ids.GetValueOrDefault(typeof(T)) + 1;

    public static void Validate(object model)
    {
        var errors = new List<ValidationResult>();
        if (!Validator.TryValidateObject(model, new ValidationContext(model), errors, validateAllProperties: true))
        {
            throw new ApiProblemException(string.Join(" ", errors.Select(e => e.ErrorMessage)));
        }
    }

    public static string NewSyncCode() => Convert.ToHexString(RandomNumberGenerator.GetBytes(4));

    public string OpenSession(StoreUser user)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        _sessions[token] = user.Id;
        user.LastLoginAt = DateTime.UtcNow;
        return token;
    }

    public StoreUser? FindSession(string token)
        => _sessions.TryGetValue(token, out var userId) ? Users.FirstOrDefault(u => u.Id == userId && u.IsActive) : null;

    public void CloseSession(string token) => _sessions.Remove(token);

    public StoreRole? RoleOf(StoreUser user)
        => Roles.FirstOrDefault(r => r.Code.Equals(user.RoleCode, StringComparison.OrdinalIgnoreCase)
                                     && (r.ClientTenantId is null || r.ClientTenantId == user.ClientTenantId));

    public bool Sees(StoreUser user, int? clientTenantId) => user.ClientTenantId is null || user.ClientTenantId == clientTenantId;

    public List<OutletDto> OutletsOf(StoreUser user)
        => Outlets.Where(o => Sees(user, o.ClientTenantId) && (user.OutletIds.Count == 0 || user.OutletIds.Contains(o.Id))).ToList();

    public T Own<T>(T item, int? clientTenantId) where T : class
    {
        _owners[item] = clientTenantId;
        return item;
    }

    public IEnumerable<T> Scoped<T>(IEnumerable<T> items, StoreUser user, int? requestedClientId = null) where T : class
    {
        var tenantId = TenantOf(user, requestedClientId);
        return items.Where(item => _owners.GetValueOrDefault(item) == tenantId);
    }

    public T Find<T>(IEnumerable<T> items, StoreUser user, Func<T, bool> match, string what) where T : class
        => items.FirstOrDefault(item => match(item) && Sees(user, _owners.GetValueOrDefault(item)))
           ?? throw new ApiProblemException($"{what} was not found.", 404, "Not found");

    public OutletDto Outlet(StoreUser user, int? outletId)
    {
        var outlets = OutletsOf(user);
        return (outletId is > 0 ? outlets.FirstOrDefault(o => o.Id == outletId) : outlets.FirstOrDefault())
               ?? throw new ApiProblemException(outletId is > 0 ? $"Outlet {outletId} was not found." : "No outlet is set up for this workspace.", 404, "Not found");
    }

    public int? TenantOf(StoreUser user, int? requestedClientId = null)
        => user.ClientTenantId ?? (requestedClientId is > 0 ? requestedClientId : Clients.FirstOrDefault()?.Id);

    public ClientTenantDto Client(StoreUser user, int? requestedClientId = null)
        => Clients.FirstOrDefault(c => c.Id == TenantOf(user, requestedClientId))
           ?? throw new ApiProblemException("Client was not found.", 404, "Not found");

    public InvoiceSeriesSettingsDto SeriesOf(OutletDto outlet)
    {
        var series = Series.FirstOrDefault(s => s.OutletId == outlet.Id);
        if (series is null)
        {
            series = new InvoiceSeriesSettingsDto { OutletId = outlet.Id, OutletName = outlet.Name, OutletCode = outlet.Code };
            Series.Add(series);
        }

        return series;
    }

    public string NextSeriesToken(OutletDto outlet, bool kot)
    {
        var series = SeriesOf(outlet);
        var now = DateTime.UtcNow;
        var period = series.ResetFrequency switch { "Daily" => now.ToString("yyyyMMdd"), "Monthly" => now.ToString("yyyyMM"), "Yearly" => now.ToString("yyyy"), _ => string.Empty };
        if (_seriesPeriods.TryGetValue((outlet.Id, kot), out var last) && last != period)
        {
            if (kot) series.NextKotNumber = 1; else series.NextInvoiceNumber = 1;
        }

        _seriesPeriods[(outlet.Id, kot)] = period;
        var (prefix, dateToken, number, padding) = kot
            ? (series.KotPrefix, series.KotDateToken, series.NextKotNumber++, series.KotPadding)
            : (series.InvoicePrefix, series.InvoiceDateToken, series.NextInvoiceNumber++, series.InvoicePadding);
        return SeriesToken(prefix, dateToken, number, padding, now);
    }

    public static string SeriesToken(string prefix, string dateToken, long number, int padding, DateTime now)
        => string.Join("-", new[] { prefix, dateToken.Length > 0 ? now.ToString(dateToken) : string.Empty, number.ToString().PadLeft(padding, '0') }
            .Where(part => part.Length > 0));
}
