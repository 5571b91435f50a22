using System.Security.Cryptography;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Shared.ViewModels;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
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
}
