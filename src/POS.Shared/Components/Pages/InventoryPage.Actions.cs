/*
 * Runs the inventory page: it loads outlets, the stock overview, approval rules, tax rules (only
 * for permitted users) and recent audit entries, then keeps the selected adjustment item and the
 * ledger item valid against the loaded products. Each product or variant is identified by a
 * "productId:variantId" key, which is shared by selection, the ledger, tax edits and the per-row
 * saving markers. Filtered lists are computed on demand from the loaded data. Ageing and
 * valuation/reorder reports are fetched lazily and then refreshed on every reload. Every
 * successful or attempted save ends in ReloadAsync, and the first error met is kept for display.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
    protected override Task OnInitializedAsync() => LoadPageAsync();

    private async Task LoadPageAsync()
    {
        // The finally block clears the loading flag even when a call throws.
        _isLoading = true;
        try
        {
            var currentUser = await AuthService.GetCurrentUserAsync();
            var outlets = await OwnerAdminApiClient.GetOutletsAsync();
            // Assigned rather than null-coalesced, so each load starts with a fresh error state;
            // later calls only fill it while it is still empty.
            _errorMessage = outlets.ErrorMessage;
            _outlets = outlets.Data ?? [];
            // A positive outlet already chosen is kept; otherwise the first active outlet is used,
            // then the first outlet, then 0 for an empty list.
            if (_adjustment.OutletId <= 0)
                _adjustment.OutletId = _outlets.FirstOrDefault(outlet => outlet.IsActive)?.Id ?? _outlets.FirstOrDefault()?.Id ?? 0;

            var overview = await InventoryApiClient.GetOverviewAsync();
            if (_errorMessage is null) _errorMessage = overview.ErrorMessage;
            _overview = overview.Data ?? new InventoryOverviewDto();

            var approvalRules = await OwnerAdminApiClient.GetApprovalRulesAsync();
            _approvalRules = approvalRules.Data ?? [];

            _canViewTaxSetup = CanViewInventoryTaxSetup(currentUser);
            // Unpermitted users get an empty list, so rules from an earlier load never linger.
            if (CanViewInventoryTaxSetup(currentUser))
            {
                var rules = await OwnerAdminApiClient.GetTaxRulesAsync();
                _taxRules = rules.Data ?? [];
            }
            else
            {
                _taxRules = [];
            }

            var audit = await InventoryApiClient.GetAuditAsync(100);
            if (_errorMessage is null) _errorMessage = audit.ErrorMessage;
            _auditLogs = audit.Data ?? [];
            // Both steps key off the products just loaded, so they must follow the overview
            // assignment.
            SyncTaxEdits();
            PruneSelection();

            // PruneSelection may have just cleared the key, in which case the first stock-tracked
            // product is picked.
            if (string.IsNullOrWhiteSpace(_selectedItemKey))
            {
                var first = _overview.Products.FirstOrDefault(item => item.TrackStock);
                if (first != null) SelectInventoryItem(InventoryItemKey(first));
            }

            // The ledger is fetched here only when a ledger item is newly chosen; ReloadAsync
            // refreshes an existing one.
            if (string.IsNullOrWhiteSpace(_ledgerItemKey))
            {
                var firstLedgerItem = _overview.Products.FirstOrDefault(item => item.TrackStock);
                if (firstLedgerItem != null)
                {
                    _ledgerItemKey = InventoryItemKey(firstLedgerItem);
                    await LoadLedgerAsync();
                }
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// A null user is denied; otherwise SuperAdmin type, OWNER role, the "*" permission or either
    /// manage permission grants access, all compared case-insensitively.
    /// </summary>
    private static bool CanViewInventoryTaxSetup(AuthUserDto? user)
        => user is not null
            && (user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
                || user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("masters.products.manage", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("masters.manage", StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// For example, product 12 with no variant gives "12:0" and variant 5 gives "12:5"; a null
    /// variant and variant 0 produce the same key.
    /// </summary>
    private static string InventoryItemKey(InventoryProductDto item)
        => $"{item.ProductId}:{item.ProductVariantId ?? 0}";

    /// <summary>
    /// A null key matches nothing, because generated keys are never null.
    /// </summary>
    private InventoryProductDto? FindInventoryItem(string? key)
        => _overview.Products.FirstOrDefault(item => InventoryItemKey(item) == key);

    /// <summary>
    /// Rebuilt from server values, so unsaved tax edits are discarded on every load; each variant
    /// gets its own entry carrying the parent ProductId.
    /// </summary>
    private void SyncTaxEdits()
    {
        _taxEdits.Clear();
        foreach (var item in _overview.Products)
        {
            _taxEdits[InventoryItemKey(item)] = new InventoryTaxMappingDto
            {
                ProductId = item.ProductId,
                HsnCode = item.HsnCode,
                TaxRate = item.TaxRate,
                CessRate = item.CessRate,
                GstType = item.GstType
            };
        }
    }

    /// <summary>
    /// Clears a selection or ledger key whose item no longer appears in the overview, along with
    /// the adjustment target and ledger rows that depended on it.
    /// </summary>
    private void PruneSelection()
    {
        if (FindInventoryItem(_selectedItemKey) is null)
        {
            _selectedItemKey = null;
            _adjustment.ProductId = 0;
            _adjustment.ProductVariantId = null;
        }

        if (FindInventoryItem(_ledgerItemKey) is null)
        {
            _ledgerItemKey = null;
            _ledger = [];
        }
    }

    private void SelectInventoryItem(string key)
    {
        var item = FindInventoryItem(key);
        if (item is null) return;
        _selectedItemKey = key;
        _adjustment.ProductId = item.ProductId;
        _adjustment.ProductVariantId = item.ProductVariantId;
    }

    private async Task LoadLedgerAsync()
    {
        var item = FindInventoryItem(_ledgerItemKey);
        if (item is null)
        {
            _ledger = [];
            return;
        }

        // Uses the ledger's own outlet and date filters, capped at 100 rows.
        var ledger = await InventoryApiClient.GetLedgerAsync(new StockLedgerFilterDto
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            OutletId = _ledgerOutletId,
            FromDate = _ledgerFromDate,
            ToDate = _ledgerToDate,
            Take = 100
        });
        _errorMessage ??= ledger.ErrorMessage;
        _ledger = ledger.Data ?? [];
    }

    /// <summary>
    /// The stock filter always applies; the search text is checked against name, category and HSN
    /// code.
    /// </summary>
    private IEnumerable<InventoryProductDto> FilteredItems
        => _overview.Products.Where(item => MatchesStockFilter(item)
            && (string.IsNullOrWhiteSpace(_search)
                || item.DisplayName.Contains(_search, StringComparison.OrdinalIgnoreCase)
                || item.CategoryName.Contains(_search, StringComparison.OrdinalIgnoreCase)
                || item.HsnCode.Contains(_search, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Keeps one row per product, the first variant in order, since tax mapping is saved per
    /// product.
    /// </summary>
    private IEnumerable<InventoryProductDto> HsnItems => FilteredItems.DistinctBy(item => item.ProductId);

    private IEnumerable<InventoryAgeingRowDto> AgeingRows
        => (_ageing?.Rows ?? []).Where(row => _bucketFilter == AllBuckets || row.Bucket == _bucketFilter);

    private IEnumerable<InventoryReorderRowDto> ReorderRows
        => (_reorder?.Rows ?? []).Where(row => (_priorityFilter == AllPriorities || row.Priority == _priorityFilter)
            && (_supplierFilter == AllSuppliers || row.SupplierName == _supplierFilter));

    /// <summary>
    /// Example: quantity 3 with reorder level 5 is low inventory, while quantity 0 counts only as
    /// out of stock. With no known expiry, the expired comparison is false, so the item is
    /// excluded.
    /// </summary>
    private bool MatchesStockFilter(InventoryProductDto item) => _stockFilter switch
    {
        UnmappedHsnFilter => string.IsNullOrWhiteSpace(item.HsnCode),
        AvailableFilter => item.IsActive && item.Quantity > 0,
        LowInventoryFilter => item.Quantity > 0 && item.Quantity <= item.ReorderLevel,
        OutOfStockFilter => item.Quantity <= 0,
        NearExpiryFilter => ExpiryOf(item) is { } expiry && expiry > DateTime.UtcNow && expiry <= DateTime.UtcNow.AddDays(NearExpiryDays),
        ExpiredFilter => ExpiryOf(item) <= DateTime.UtcNow,
        InactiveFilter => !item.IsActive,
        _ => true
    };

    /// <summary>
    /// Expiry is the last receipt plus the alert days, for instance received date plus 30 days.
    /// Rows with zero alert days or no receipt date yield null.
    /// </summary>
    private DateTime? ExpiryOf(InventoryProductDto item)
        => _ageing?.Rows.FirstOrDefault(row => row.ProductId == item.ProductId && row.ProductVariantId == item.ProductVariantId)
            is { ExpiryAlertDays: > 0, LastReceivedAt: { } received } row
            ? received.AddDays(row.ExpiryAlertDays)
            : null;

    private async Task SetStockFilterAsync(string filter)
    {
        _stockFilter = filter;
        // The expiry filters need ageing data, so it is loaded on first use only.
        if (filter is NearExpiryFilter or ExpiredFilter && _ageing is null) await LoadAgeingAsync();
    }

    private async Task LoadAgeingAsync()
    {
        var ageing = await InventoryApiClient.GetAgeingAsync();
        _errorMessage ??= ageing.ErrorMessage;
        _ageing = ageing.Data ?? new InventoryAgeingReportDto();
    }

    private async Task LoadReportsAsync()
    {
        var valuation = await InventoryApiClient.GetValuationAsync();
        var reorder = await InventoryApiClient.GetReorderSuggestionsAsync();
        // When both calls fail, the valuation error takes precedence.
        _errorMessage ??= valuation.ErrorMessage ?? reorder.ErrorMessage;
        _valuation = valuation.Data ?? new InventoryValuationDto();
        _reorder = reorder.Data ?? new InventoryReorderReportDto();
    }

    private async Task ReloadAsync()
    {
        // The page load runs first so stale keys are pruned before the ledger refresh; reports are
        // refreshed only if they were loaded before.
        await LoadPageAsync();
        await LoadLedgerAsync();
        if (_ageing is not null) await LoadAgeingAsync();
        if (_valuation is not null) await LoadReportsAsync();
    }

    private async Task SelectAdjustmentItemAsync(string key)
    {
        SelectInventoryItem(key);
        _ledgerItemKey = key;
        await LoadLedgerAsync();
    }

    private async Task AdjustItemAsync(InventoryProductDto item)
    {
        await SelectAdjustmentItemAsync(InventoryItemKey(item));
        // Relies on the tabs reference being assigned by the rendered markup.
        await _tabs!.ActivatePanelAsync(InventoryAdjustmentsTab);
    }

    private async Task SaveAdjustmentAsync()
    {
        _isSaving = true;
        var result = await InventoryApiClient.AdjustStockAsync(_adjustment);
        _isSaving = false;
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage!, Severity.Error);
            return;
        }

        Snackbar.Add("Stock adjusted.", Severity.Success);
        // Only quantity and reason are reset, so the outlet and item stay selected for the next
        // adjustment.
        _adjustment.Quantity = 0;
        _adjustment.Reason = string.Empty;
        await ReloadAsync();
    }

    private async Task ToggleAvailabilityAsync(InventoryProductDto item)
    {
        // Marks which row shows a saving state while the request runs.
        _savingAvailabilityKey = InventoryItemKey(item);
        var result = await InventoryApiClient.SetAvailabilityAsync(new InventoryAvailabilityDto
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            IsActive = !item.IsActive
        });
        _savingAvailabilityKey = null;
        if (!result.IsSuccess) Snackbar.Add(result.ErrorMessage!, Severity.Error);
        // Reloads even after a failure so the row reflects server state.
        await ReloadAsync();
    }

    /// <summary>
    /// Matches on GST percent and type only; cess is not compared, so the first matching rule wins.
    /// </summary>
    private TaxRuleDto? TaxRuleOf(InventoryTaxMappingDto edit)
        => _taxRules.FirstOrDefault(rule => rule.GstPercent == edit.TaxRate && rule.GstType == edit.GstType);

    private void ApplyTaxRule(InventoryTaxMappingDto edit, int ruleId)
    {
        // Throws if the id is not among the loaded tax rules.
        var rule = _taxRules.First(rule => rule.Id == ruleId);
        edit.TaxRate = rule.GstPercent;
        edit.GstType = rule.GstType;
        edit.CessRate = rule.CessPercent;
    }

    private async Task SaveTaxMappingAsync(InventoryProductDto item)
    {
        _savingTaxKey = InventoryItemKey(item);
        // An entry exists for every loaded product because SyncTaxEdits builds one per key.
        var result = await InventoryApiClient.MapTaxAsync(_taxEdits[_savingTaxKey]);
        _savingTaxKey = null;
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage!, Severity.Error);
            return;
        }

        Snackbar.Add($"{item.DisplayName} mapped.", Severity.Success);
        await ReloadAsync();
    }

    /// <summary>
    /// Applies the chosen rule to each distinct product in the current filter, one request at a
    /// time. It stops at the first failure, leaving earlier saves in place, and the reload then
    /// restores the edits from the server.
    /// </summary>
    private async Task ApplyBulkTaxRuleAsync()
    {
        _isBulkSaving = true;
        foreach (var item in HsnItems.ToList())
        {
            var edit = _taxEdits[InventoryItemKey(item)];
            ApplyTaxRule(edit, _bulkTaxRuleId);
            var result = await InventoryApiClient.MapTaxAsync(edit);
            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage!, Severity.Error);
                break;
            }
        }

        _isBulkSaving = false;
        await ReloadAsync();
    }
}
