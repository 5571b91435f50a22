/*
 * Gives admin screens typed async calls to the owner-admin, super-admin and subscription HTTP
 * endpoints, covering outlets, tables, menus, settings, coupons, tax, printing, clients,
 * subscriptions, roles, staff and approvals. Every public method hands a lambda and a short label
 * to ApiClientHelper.ExecuteAsync and returns the ApiResult task it produces. Inside each lambda
 * the same order recurs: get an authorized HttpClient from the two injected services, build the
 * URL, send, check the status, then deserialize. Reads substitute an empty DTO or list when the
 * body is JSON null, saves return the server's copy of the record, and deletes return true. The
 * two injected services are the only state, and no method reassigns them.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using POS.Shared.Dtos;
using POS.Shared.Exceptions;

namespace POS.Shared.Services;

/// <summary>
/// Holds no caches or per-request fields, only its two dependencies. Each call therefore builds its
/// own URL and asks for its own authorized client, and nothing computed in one call is visible to
/// another.
/// </summary>
public class OwnerAdminApiClient
{
    /// <summary>
    /// Source of HttpClient instances. This class never creates a client from it directly; it only
    /// forwards it, together with the auth service, to CreateAuthorizedClientAsync on every
    /// request.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Only ever passed on to CreateAuthorizedClientAsync. This class reads nothing from it itself,
    /// so all authorization details stay inside the helper.
    /// </summary>
    private readonly IClientAuthService _authService;

    /// <summary>
    /// Stores both dependencies exactly as given. No argument validation happens here, and no
    /// client is created until the first method runs.
    /// </summary>
    public OwnerAdminApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// Fetches the single dashboard object for the signed-in owner. There is no parameter, so the
    /// URL is fixed.
    /// </summary>
    public Task<ApiResult<OwnerDashboardDto>> GetDashboardAsync(
        CancellationToken cancellationToken = default)
    {
        // The lambda is deferred: nothing is sent until ExecuteAsync invokes it. Any exception
        // from creating the client or reading the body is therefore raised inside that call, not
        // when this method returns its task.
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            // A client is requested on every call instead of being kept in a field, so no
            // HttpClient is held by this class between calls. Each method in the file repeats this
            // step as its first action.
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // GetFromJsonAsync throws HttpRequestException on a non-success status, so reads need
            // no separate status check. The ?? only covers a successful response whose body is the
            // JSON literal null, which becomes a new, default-filled dashboard DTO instead of
            // null.
            return await client.GetFromJsonAsync<OwnerDashboardDto>("api/owner-admin/dashboard", cancellationToken)
                ?? new OwnerDashboardDto();
        }, "Owner dashboard");
    }

    /// <summary>
    /// When the body is JSON null, the result is an empty list rather than null, so callers can
    /// enumerate the result directly.
    /// </summary>
    public Task<ApiResult<List<OutletDto>>> GetOutletsAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<OutletDto>>("api/owner-admin/outlets", cancellationToken)
                ?? new List<OutletDto>();
        }, "Outlets");
    }

    /// <summary>
    /// Unfiltered list of countries. It follows the same read pattern and falls back to an empty
    /// list on a JSON null body.
    /// </summary>
    public Task<ApiResult<List<LocationCountryDto>>> GetCountriesAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<LocationCountryDto>>("api/owner-admin/locations/countries", cancellationToken)
                ?? new List<LocationCountryDto>();
        }, "Location countries");
    }

    /// <summary>
    /// countryCode goes into the query string through Uri.EscapeDataString. For example, "a
    /// b&amp;c" is sent as a%20b%26c, so the value cannot split into a second parameter. A null
    /// code makes EscapeDataString throw ArgumentNullException inside the lambda, before any
    /// request is sent.
    /// </summary>
    public Task<ApiResult<List<LocationStateDto>>> GetStatesAsync(
        string countryCode,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<LocationStateDto>>(
                       $"api/owner-admin/locations/states?countryCode={Uri.EscapeDataString(countryCode)}",
                       cancellationToken)
                   ?? new List<LocationStateDto>();
        }, "Location states");
    }

    /// <summary>
    /// Same escaping as GetStatesAsync, applied to stateCode on the cities route. A null stateCode
    /// throws before the request, and a JSON null body yields an empty list.
    /// </summary>
    public Task<ApiResult<List<LocationCityDto>>> GetCitiesAsync(
        string stateCode,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<LocationCityDto>>(
                       $"api/owner-admin/locations/cities?stateCode={Uri.EscapeDataString(stateCode)}",
                       cancellationToken)
                   ?? new List<LocationCityDto>();
        }, "Location cities");
    }

    /// <summary>
    /// Posts the upsert DTO as JSON and returns the outlet as the server sends it back. Any fields
    /// the server fills in are visible only on the returned object, not on the request.
    /// </summary>
    public Task<ApiResult<OutletDto>> SaveOutletAsync(
        OutletUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/outlets", request, cancellationToken);
            // The status check has to come before the body is read. Otherwise an error payload
            // would be deserialized as if it were an OutletDto.
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<OutletDto>(cancellationToken);
        }, "Outlet save");
    }

    /// <summary>
    /// Posts with null content, so no request body is sent. The outlet id in the path alone selects
    /// the target, and the outlet comes back in the response after the status check.
    /// </summary>
    public Task<ApiResult<OutletDto>> RegenerateCaptainSyncCodeAsync(
        int outletId,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsync($"{ControllerRoutes.OwnerAdmin}/outlets/{outletId}/captain-sync-code", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<OutletDto>(cancellationToken);
        }, "Captain sync code");
    }

    /// <summary>
    /// outletId is placed in the path without a range check. Zero or a negative id is sent as it
    /// is, and the server decides what to return.
    /// </summary>
    public Task<ApiResult<List<AdminDiningTableDto>>> GetTablesAsync(
        int outletId,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<AdminDiningTableDto>>($"{ControllerRoutes.OwnerAdmin}/outlets/{outletId}/tables", cancellationToken)
                ?? new List<AdminDiningTableDto>();
        }, "Outlet tables");
    }

    /// <summary>
    /// Follows the same order as the outlet save (post the DTO, check the status, read the returned
    /// table), against the tables route.
    /// </summary>
    public Task<ApiResult<AdminDiningTableDto>> SaveTableAsync(
        DiningTableUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/tables", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<AdminDiningTableDto>(cancellationToken);
        }, "Table save");
    }

    /// <summary>
    /// true is the only value this lambda can return, and it is reached only after
    /// EnsureSuccessOrThrowFriendlyAsync completes. A false result therefore never stands for a
    /// failed delete.
    /// </summary>
    public Task<ApiResult<bool>> DeleteTableAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/tables/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);

            return true;
        }, "Table delete");
    }

    /// <summary>
    /// Menus for one outlet, identified in the path. A JSON null body yields an empty list.
    /// </summary>
    public Task<ApiResult<List<AdminMenuDto>>> GetMenusAsync(
        int outletId,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<AdminMenuDto>>($"{ControllerRoutes.OwnerAdmin}/outlets/{outletId}/menus", cancellationToken)
                ?? new List<AdminMenuDto>();
        }, "Outlet menus");
    }

    /// <summary>
    /// Post, then status check, then read the saved menu. The menu id, if any, travels inside the
    /// request DTO rather than in the URL.
    /// </summary>
    public Task<ApiResult<AdminMenuDto>> SaveMenuAsync(
        MenuUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/menus", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<AdminMenuDto>(cancellationToken);
        }, "Menu save");
    }

    /// <summary>
    /// Same shape as DeleteTableAsync: a DELETE with the id in the path, a status check, then a
    /// constant true. The label passed to ExecuteAsync is "Catalog delete", which does not match
    /// the method name.
    /// </summary>
    public Task<ApiResult<bool>> DeleteMenuAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/menus/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);

            return true;
        }, "Catalog delete");
    }

    /// <summary>
    /// A JSON null body yields a new MenuAssignmentsDto with its default contents rather than null.
    /// The menu is chosen by menuId in the path.
    /// </summary>
    public Task<ApiResult<MenuAssignmentsDto>> GetMenuAssignmentsAsync(
        int menuId,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<MenuAssignmentsDto>($"{ControllerRoutes.OwnerAdmin}/menus/{menuId}/assignments", cancellationToken)
                ?? new MenuAssignmentsDto();
        }, "Menu assignments");
    }

    /// <summary>
    /// Unlike the read, which puts menuId in the path, the save posts to a fixed assignments route
    /// and carries everything in the request body. The server's view of the assignments is
    /// returned.
    /// </summary>
    public Task<ApiResult<MenuAssignmentsDto>> SaveMenuAssignmentsAsync(
        MenuAssignmentUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/menus/assignments", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<MenuAssignmentsDto>(cancellationToken);
        }, "Menu assignment save");
    }

    /// <summary>
    /// Get and save for currency settings share one URL and differ only in HTTP method. A JSON null
    /// body on the read yields a default CurrencySettingsDto.
    /// </summary>
    public Task<ApiResult<CurrencySettingsDto>> GetCurrencySettingsAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<CurrencySettingsDto>("api/owner-admin/settings/currency", cancellationToken)
                ?? new CurrencySettingsDto();
        }, "Currency settings");
    }

    /// <summary>
    /// Takes the upsert DTO but returns the full CurrencySettingsDto as the server reports it after
    /// saving. Reading happens only after the status check.
    /// </summary>
    public Task<ApiResult<CurrencySettingsDto>> SaveCurrencySettingsAsync(
        CurrencySettingsUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/settings/currency", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<CurrencySettingsDto>(cancellationToken);
        }, "Currency settings save");
    }

    /// <summary>
    /// Expression-bodied version of the same read pattern. It behaves like the block-bodied methods
    /// above, and a JSON null body yields a default CreditPolicySettingsDto.
    /// </summary>
    public Task<ApiResult<CreditPolicySettingsDto>> GetCreditPolicySettingsAsync(
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<CreditPolicySettingsDto>("api/owner-admin/settings/credit-policy", cancellationToken)
                ?? new CreditPolicySettingsDto();
        }, "Credit policy settings");

    /// <summary>
    /// Request and response use the same DTO type, so the returned object can directly replace the
    /// one that was edited.
    /// </summary>
    public Task<ApiResult<CreditPolicySettingsDto>> SaveCreditPolicySettingsAsync(
        CreditPolicySettingsDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/settings/credit-policy", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<CreditPolicySettingsDto>(cancellationToken);
        }, "Credit policy settings save");

    /// <summary>
    /// activeOnly is always sent. outletId is appended only when it has a value.
    /// </summary>
    public Task<ApiResult<List<DiscountCouponDto>>> GetDiscountCouponsAsync(
        bool activeOnly = false,
        int? outletId = null,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // bool.ToString() gives "True" or "False", so the value is lowercased. For example,
            // activeOnly true with outletId 5 gives discount-coupons?activeOnly=true&outletId=5.
            // With the defaults, the URL ends at activeOnly=false.
            var query = $"activeOnly={activeOnly.ToString().ToLowerInvariant()}";
            if (outletId.HasValue)
            {
                query += $"&outletId={outletId.Value}";
            }

            return await client.GetFromJsonAsync<List<DiscountCouponDto>>(
                       $"api/owner-admin/discount-coupons?{query}",
                       cancellationToken)
                   ?? new List<DiscountCouponDto>();
        }, "Discount coupons");

    /// <summary>
    /// Posts the coupon upsert and returns the stored coupon once the status check has passed.
    /// </summary>
    public Task<ApiResult<DiscountCouponDto>> SaveDiscountCouponAsync(
        DiscountCouponUpsertDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/discount-coupons", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<DiscountCouponDto>(cancellationToken);
        }, "Discount coupon save");

    /// <summary>
    /// Deletes by id in the path. As with the other deletes, true is returned only after the status
    /// check completes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteDiscountCouponAsync(
        int id,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/discount-coupons/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Discount coupon delete");

    /// <summary>
    /// bestOffer goes in the query string, lowered like activeOnly, and the quote details go in the
    /// JSON body. The result is the coupon the server answers with, or null when it sends none.
    /// </summary>
    public Task<ApiResult<DiscountCouponDto>> QuoteCouponRedemptionAsync(
        CouponRedemptionQuoteDto request,
        bool bestOffer = false,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync(
                $"api/owner-admin/discount-coupons/quote?bestOffer={bestOffer.ToString().ToLowerInvariant()}",
                request,
                cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // The body is read as text first because ReadFromJsonAsync throws on an empty body.
            // Reading the string lets both an empty response and a literal null become a null
            // result.
            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            // The text is trimmed and compared ignoring case, so " null " and "NULL" both count as
            // no coupon, and so does a body of only whitespace.
            if (string.IsNullOrWhiteSpace(json) || string.Equals(json.Trim(), "null", System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // JsonSerializerDefaults.Web gives camelCase, case-insensitive property matching, the
            // same defaults the ReadFromJsonAsync calls elsewhere in the file rely on. A new
            // options instance is built on every call.
            return JsonSerializer.Deserialize<DiscountCouponDto>(
                json,
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }, "Coupon redemption");

    /// <summary>
    /// Returns every invoice series setting as a list, or an empty list when the body is JSON null.
    /// </summary>
    public Task<ApiResult<List<InvoiceSeriesSettingsDto>>> GetInvoiceSeriesSettingsAsync(
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<InvoiceSeriesSettingsDto>>("api/owner-admin/settings/invoice-series", cancellationToken)
                ?? new List<InvoiceSeriesSettingsDto>();
        }, "Invoice series settings");

    /// <summary>
    /// Saves one series through the upsert DTO and returns the stored InvoiceSeriesSettingsDto
    /// after the status check.
    /// </summary>
    public Task<ApiResult<InvoiceSeriesSettingsDto>> SaveInvoiceSeriesSettingsAsync(
        InvoiceSeriesSettingsUpsertDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/settings/invoice-series", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<InvoiceSeriesSettingsDto>(cancellationToken);
        }, "Invoice series save");

    /// <summary>
    /// clientTenantId is optional. When it is omitted, the request carries no tenant filter at all.
    /// </summary>
    public Task<ApiResult<List<TaxRuleDto>>> GetTaxRulesAsync(
        int? clientTenantId = null,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Only a positive id is sent. Null, 0 and negatives all drop the query, so 7 gives
            // tax-rules?clientTenantId=7, while 0 requests tax-rules with no parameter.
            var query = clientTenantId.HasValue && clientTenantId.Value > 0
                ? $"?clientTenantId={clientTenantId.Value}"
                : string.Empty;
            return await client.GetFromJsonAsync<List<TaxRuleDto>>("api/owner-admin/settings/tax-rules" + query, cancellationToken)
                ?? new List<TaxRuleDto>();
        }, "Tax rules");

    /// <summary>
    /// Reads a single tax profile, with the same optional tenant id as GetTaxRulesAsync but a
    /// different inclusion rule.
    /// </summary>
    public Task<ApiResult<ClientTaxProfileDto>> GetClientTaxProfileAsync(
        int? clientTenantId = null,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Here any value, including 0 or a negative, is sent, and only null leaves the query
            // out. So clientTenantId 0 gives tax-profile?clientTenantId=0, whereas
            // GetTaxRulesAsync drops it.
            var query = clientTenantId.HasValue ? $"?clientTenantId={clientTenantId.Value}" : string.Empty;
            return await client.GetFromJsonAsync<ClientTaxProfileDto>("api/owner-admin/settings/tax-profile" + query, cancellationToken)
                ?? new ClientTaxProfileDto();
        }, "Tax profile");

    /// <summary>
    /// Posts the rule upsert to the same literal route that GetTaxRulesAsync reads, and returns the
    /// stored rule.
    /// </summary>
    public Task<ApiResult<TaxRuleDto>> SaveTaxRuleAsync(
        TaxRuleUpsertDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/settings/tax-rules", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TaxRuleDto>(cancellationToken);
        }, "Tax rule save");

    /// <summary>
    /// Deletes by id through the ControllerRoutes prefix rather than the literal route used by the
    /// tax-rule read and save.
    /// </summary>
    public Task<ApiResult<bool>> DeleteTaxRuleAsync(
        int id,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/settings/tax-rules/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Tax rule delete");

    /// <summary>
    /// Reads the receipt template settings, falling back to a default DTO on a JSON null body.
    /// </summary>
    public Task<ApiResult<ReceiptTemplateSettingsDto>> GetReceiptTemplateSettingsAsync(
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<ReceiptTemplateSettingsDto>("api/owner-admin/settings/receipt-template", cancellationToken)
                ?? new ReceiptTemplateSettingsDto();
        }, "Receipt template settings");

    /// <summary>
    /// Like the credit-policy save, it sends and receives the same DTO type, so the returned
    /// settings can replace the edited copy.
    /// </summary>
    public Task<ApiResult<ReceiptTemplateSettingsDto>> SaveReceiptTemplateSettingsAsync(
        ReceiptTemplateSettingsDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/settings/receipt-template", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ReceiptTemplateSettingsDto>(cancellationToken);
        }, "Receipt template settings save");

    /// <summary>
    /// A null outletId leaves out the filter. Any value, including 0, is sent as ?outletId=N.
    /// </summary>
    public Task<ApiResult<List<PrintRouteDto>>> GetPrintRoutesAsync(
        int? outletId = null,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var query = outletId.HasValue ? $"?outletId={outletId.Value}" : string.Empty;
            return await client.GetFromJsonAsync<List<PrintRouteDto>>("api/owner-admin/print-routes" + query, cancellationToken)
                ?? new List<PrintRouteDto>();
        }, "Print routes");

    /// <summary>
    /// Fetches the installed printers list from the print-routes endpoint. It takes no parameters
    /// and falls back to an empty list.
    /// </summary>
    public Task<ApiResult<List<InstalledPrinterDto>>> GetInstalledPrintersAsync(
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<InstalledPrinterDto>>("api/owner-admin/print-routes/installed-printers", cancellationToken)
                ?? new List<InstalledPrinterDto>();
        }, "Installed printers");

    /// <summary>
    /// The result type is nullable and, unlike the other reads, has no fallback value. A JSON null
    /// body gives a successful result that holds null.
    /// </summary>
    public Task<ApiResult<PrintRouteDto?>> ResolvePrintRouteAsync(
        int? outletId,
        string printType,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // printType is required and escaped. When an outlet is given, it is placed in front:
            // outletId 3 with printType "A B" gives resolve?outletId=3&printType=A%20B. A null
            // printType makes EscapeDataString throw before any request.
            var query = $"printType={Uri.EscapeDataString(printType)}";
            if (outletId.HasValue) query = $"outletId={outletId.Value}&{query}";
            return await client.GetFromJsonAsync<PrintRouteDto?>("api/owner-admin/print-routes/resolve?" + query, cancellationToken);
        }, "Print route resolve");

    /// <summary>
    /// Posts the route upsert and returns the stored PrintRouteDto once the status check passes.
    /// </summary>
    public Task<ApiResult<PrintRouteDto>> SavePrintRouteAsync(
        PrintRouteUpsertDto request,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/owner-admin/print-routes", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<PrintRouteDto>(cancellationToken);
        }, "Print route save");

    /// <summary>
    /// Deletes by id in the path and returns true only after the status check completes.
    /// </summary>
    public Task<ApiResult<bool>> DeletePrintRouteAsync(
        int id,
        CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/print-routes/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Print route delete");

    /// <summary>
    /// Uses the super-admin clients route constant rather than the owner-admin prefix.
    /// SaveClientAsync posts to the same constant.
    /// </summary>
    public Task<ApiResult<List<ClientTenantDto>>> GetClientsAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<ClientTenantDto>>(ControllerRoutes.SuperAdminClients, cancellationToken)
                ?? new List<ClientTenantDto>();
        }, "Clients");
    }

    /// <summary>Platform-wide fleet dashboard (Super Admin).</summary>
    public Task<ApiResult<PlatformFleetDashboardDto>> GetPlatformFleetAsync(
        CancellationToken cancellationToken = default)
    {
        // Same read pattern on the fleet route constant. A JSON null body yields a default
        // PlatformFleetDashboardDto.
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<PlatformFleetDashboardDto>(ControllerRoutes.SuperAdminFleet, cancellationToken)
                ?? new PlatformFleetDashboardDto();
        }, "Platform fleet");
    }

    /// <summary>
    /// Handles failure itself instead of calling EnsureSuccessOrThrowFriendlyAsync, turning the
    /// server's problem details into a BusinessRuleException.
    /// </summary>
    public Task<ApiResult<ClientTenantDto>> SaveClientAsync(
        ClientTenantUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync(ControllerRoutes.SuperAdminClients, request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // The error body is parsed as ApiProblemDetails. A JSON null body leaves every
                // problem?. access null. An empty or non-JSON error body makes this read throw, so
                // the BusinessRuleException is never built.
                var problem = await response.Content.ReadFromJsonAsync<ApiProblemDetails>(cancellationToken);
                // The message falls back from Detail to Title to a fixed text, and Title, possibly
                // null, is passed as the second argument. For example, with Title set and Detail
                // missing, Title supplies both the message and the second argument.
                throw new BusinessRuleException(problem?.Detail ?? problem?.Title ?? "Unable to save client.", problem?.Title);
            }

            // This line is reached only on a success status, so the body is read as the saved
            // ClientTenantDto.
            return await response.Content.ReadFromJsonAsync<ClientTenantDto>(cancellationToken);
        }, "Client save");
    }

    /// <summary>
    /// Lists the plans from the SubscriptionPlans route constant, or returns an empty list on a
    /// JSON null body.
    /// </summary>
    public Task<ApiResult<List<SubscriptionPlanDto>>> GetSubscriptionPlansAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<SubscriptionPlanDto>>(ControllerRoutes.SubscriptionPlans, cancellationToken)
                ?? new List<SubscriptionPlanDto>();
        }, "Subscription plans");
    }

    /// <summary>
    /// The tenant id is optional. Without it, the request carries no tenant filter at all.
    /// </summary>
    public Task<ApiResult<TenantSubscriptionDto>> GetSubscriptionAsync(
        int? clientTenantId = null,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // The `is > 0` pattern is false for null, so null, 0 and negatives all leave out the
            // query. A value of 12 interpolates as ?clientTenantId=12.
            var query = clientTenantId is > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
            return await client.GetFromJsonAsync<TenantSubscriptionDto>(ControllerRoutes.SubscriptionCurrent + query, cancellationToken)
                ?? new TenantSubscriptionDto();
        }, "Subscription");
    }

    /// <summary>
    /// Uses the same positive-only tenant filter as GetSubscriptionAsync, on the events route, and
    /// falls back to an empty list.
    /// </summary>
    public Task<ApiResult<List<SubscriptionEventDto>>> GetSubscriptionEventsAsync(
        int? clientTenantId = null,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var query = clientTenantId is > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
            return await client.GetFromJsonAsync<List<SubscriptionEventDto>>(ControllerRoutes.SubscriptionEvents + query, cancellationToken)
                ?? new List<SubscriptionEventDto>();
        }, "Subscription history");
    }

    /// <summary>
    /// Same positive-only tenant filter, on the alerts route. A JSON null body yields an empty
    /// list.
    /// </summary>
    public Task<ApiResult<List<SubscriptionAlertDto>>> GetSubscriptionAlertsAsync(
        int? clientTenantId = null,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var query = clientTenantId is > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
            return await client.GetFromJsonAsync<List<SubscriptionAlertDto>>(ControllerRoutes.SubscriptionAlerts + query, cancellationToken)
                ?? new List<SubscriptionAlertDto>();
        }, "Subscription alerts");
    }

    /// <summary>
    /// alertId is a long rather than an int. The route is a literal string instead of a
    /// ControllerRoutes constant, and the POST carries no body.
    /// </summary>
    public Task<ApiResult<bool>> MarkSubscriptionAlertReadAsync(
        long alertId,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsync($"api/subscriptions/alerts/{alertId}/read", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Subscription alert");
    }

    /// <summary>
    /// Posts the change request and returns the subscription state the server reports afterward,
    /// read only after the status check.
    /// </summary>
    public Task<ApiResult<TenantSubscriptionDto>> ChangeSubscriptionAsync(
        SubscriptionChangeDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync(ControllerRoutes.SubscriptionChange, request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<TenantSubscriptionDto>(cancellationToken);
        }, "Subscription update");
    }

    /// <summary>
    /// Reads the permission list from a literal owner-admin route and falls back to an empty list.
    /// </summary>
    public Task<ApiResult<List<PermissionDto>>> GetPermissionsAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<PermissionDto>>("api/owner-admin/permissions", cancellationToken)
                ?? new List<PermissionDto>();
        }, "Permissions");
    }

    /// <summary>
    /// Lists roles from the ControllerRoutes owner-admin prefix. A JSON null body yields an empty
    /// list.
    /// </summary>
    public Task<ApiResult<List<RoleDto>>> GetRolesAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<RoleDto>>($"{ControllerRoutes.OwnerAdmin}/roles", cancellationToken)
                ?? new List<RoleDto>();
        }, "Roles");
    }

    /// <summary>
    /// Posts the role upsert and returns the stored role once the status check passes.
    /// </summary>
    public Task<ApiResult<RoleDto>> SaveRoleAsync(
        RoleUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/roles", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<RoleDto>(cancellationToken);
        }, "Role save");
    }

    /// <summary>
    /// Lists staff users, with the usual empty-list fallback for a JSON null body.
    /// </summary>
    public Task<ApiResult<List<StaffUserDto>>> GetStaffUsersAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<StaffUserDto>>($"{ControllerRoutes.OwnerAdmin}/staff-users", cancellationToken)
                ?? new List<StaffUserDto>();
        }, "Staff users");
    }

    /// <summary>
    /// Creates or updates a staff user through a single POST and returns the server's copy of the
    /// user.
    /// </summary>
    public Task<ApiResult<StaffUserDto>> SaveStaffUserAsync(
        StaffUserUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/staff-users", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<StaffUserDto>(cancellationToken);
        }, "Staff user save");
    }

    /// <summary>
    /// Deletes by id in the path. As with the other deletes, true is returned only after the status
    /// check completes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteStaffUserAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.DeleteAsync($"{ControllerRoutes.OwnerAdmin}/staff-users/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);

            return true;
        }, "Staff user delete");
    }

    /// <summary>
    /// Reads every approval rule, with no filter, and falls back to an empty list.
    /// </summary>
    public Task<ApiResult<List<ApprovalRuleDto>>> GetApprovalRulesAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<ApprovalRuleDto>>($"{ControllerRoutes.OwnerAdmin}/approval-rules", cancellationToken)
                ?? new List<ApprovalRuleDto>();
        }, "Approval rules");
    }

    /// <summary>
    /// Posts the rule upsert and returns the stored ApprovalRuleDto after the status check.
    /// </summary>
    public Task<ApiResult<ApprovalRuleDto>> SaveApprovalRuleAsync(
        ApprovalRuleUpsertDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/approval-rules", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ApprovalRuleDto>(cancellationToken);
        }, "Approval rule save");
    }

    /// <summary>
    /// Validation is a POST so the request DTO can travel in the body. The HTTP status only gates
    /// the read, and the outcome is whatever the returned ApprovalValidationResultDto holds.
    /// </summary>
    public Task<ApiResult<ApprovalValidationResultDto>> ValidateApprovalAsync(
        ApprovalValidationRequestDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/approval-rules/validate", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ApprovalValidationResultDto>(cancellationToken);
        }, "Approval validation");
    }

    /// <summary>
    /// Posts the OTP creation request and returns the created ApprovalOtpRequestDto after the
    /// status check.
    /// </summary>
    public Task<ApiResult<ApprovalOtpRequestDto>> CreateApprovalOtpAsync(
        ApprovalOtpCreateDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/approval-otp", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ApprovalOtpRequestDto>(cancellationToken);
        }, "Approval OTP request");
    }

    /// <summary>
    /// Returns the same ApprovalValidationResultDto type as ValidateApprovalAsync, so callers can
    /// handle rule-based and OTP-based validation in the same way.
    /// </summary>
    public Task<ApiResult<ApprovalValidationResultDto>> ValidateApprovalOtpAsync(
        ApprovalOtpValidateDto request,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync($"{ControllerRoutes.OwnerAdmin}/approval-otp/validate", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ApprovalValidationResultDto>(cancellationToken);
        }, "Approval OTP validation");
    }

    /// <summary>
    /// Reads pending OTP requests from a fixed route, with no filter, and falls back to an empty
    /// list.
    /// </summary>
    public Task<ApiResult<List<ApprovalOtpRequestDto>>> GetPendingApprovalOtpsAsync(
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<ApprovalOtpRequestDto>>($"{ControllerRoutes.OwnerAdmin}/approval-otp/pending", cancellationToken)
                ?? new List<ApprovalOtpRequestDto>();
        }, "Pending approval OTPs");
    }

    /// <summary>
    /// The filter is optional. Each set property becomes one query parameter.
    /// </summary>
    public Task<ApiResult<List<ApprovalAuditLogDto>>> GetApprovalAuditLogsAsync(
        ApprovalAuditFilterDto? filter = null,
        CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            // Reassigns the captured parameter, so a null filter becomes a default
            // ApprovalAuditFilterDto, and its Take is still sent.
            filter ??= new ApprovalAuditFilterDto();
            // take is always the first parameter. The others are added in a fixed order only when
            // set, then joined with '&'.
            var query = new List<string>
            {
                $"take={filter.Take}"
            };
            if (filter.OutletId.HasValue)
            {
                query.Add($"outletId={filter.OutletId.Value}");
            }

            if (!string.IsNullOrWhiteSpace(filter.ActionCode))
            {
                // ActionCode is trimmed before escaping, and a blank or whitespace-only code is
                // skipped entirely rather than sent as an empty value.
                query.Add($"actionCode={Uri.EscapeDataString(filter.ActionCode.Trim())}");
            }

            if (filter.IsApproved.HasValue)
            {
                // The bool is lowered like the other flags, so true is sent as isApproved=true.
                query.Add($"isApproved={filter.IsApproved.Value.ToString().ToLowerInvariant()}");
            }

            if (filter.FromDate.HasValue)
            {
                // Dates are converted to UTC and written in the round-trip "O" format. They are
                // then escaped because that text contains colons, which are sent as %3A.
                query.Add($"fromDate={Uri.EscapeDataString(filter.FromDate.Value.ToUniversalTime().ToString("O"))}");
            }

            if (filter.ToDate.HasValue)
            {
                // Same UTC conversion, "O" format and escaping as fromDate, applied to the upper
                // bound.
                query.Add($"toDate={Uri.EscapeDataString(filter.ToDate.Value.ToUniversalTime().ToString("O"))}");
            }

            // The client is requested only after the query is built, so an exception while
            // building the query happens before any client is asked for.
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<ApprovalAuditLogDto>>(
                       $"{ControllerRoutes.OwnerAdmin}/approval-audit?{string.Join('&', query)}",
                       cancellationToken)
                   ?? new List<ApprovalAuditLogDto>();
        }, "Approval audit");
    }
}
