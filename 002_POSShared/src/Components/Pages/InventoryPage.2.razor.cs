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
        _isLoading = true;
        try
        {
            var currentUser = await AuthService.GetCurrentUserAsync();
            var outlets = await OwnerAdminApiClient.GetOutletsAsync();
            _errorMessage = outlets.ErrorMessage;
            _outlets = outlets.Data ?? [];
            if (_adjustment.OutletId <= 0)
                _adjustment.OutletId = _outlets.FirstOrDefault(outlet => outlet.IsActive)?.Id ?? _outlets.FirstOrDefault()?.Id ?? 0;

            var overview = await InventoryApiClient.GetOverviewAsync();
            if (_errorMessage is null) _errorMessage = overview.ErrorMessage;
            _overview = overview.Data ?? new InventoryOverviewDto();

            var approvalRules = await OwnerAdminApiClient.GetApprovalRulesAsync();
            _approvalRules = approvalRules.Data ?? [];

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
            SyncTaxEdits();
            PruneSelection();

            if (string.IsNullOrWhiteSpace(_selectedItemKey))
            {
                var first = _overview.Products.FirstOrDefault(item => item.TrackStock);
                if (first != null) SelectInventoryItem(InventoryItemKey(first));
            }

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

    private static bool CanViewInventoryTaxSetup(AuthUserDto? user)
        => user is not null
            && (user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
                || user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("masters.products.manage", StringComparer.OrdinalIgnoreCase)
                || user.PermissionCodes.Contains("masters.manage", StringComparer.OrdinalIgnoreCase));

    private static string InventoryItemKey(InventoryProductDto item)
        => $"{item.ProductId}:{item.ProductVariantId ?? 0}";

    private InventoryProductDto? FindInventoryItem(string? key)
        => _overview.Products.FirstOrDefault(item => InventoryItemKey(item) == key);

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
                GstType = item.GstType
            };
        }
    }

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
}
