/*
 * Manages the bulk product entry dialog's scope and preview state: which client and outlet the
 * entry is for, a confirmation before a scope change wipes draft rows, reloading categories, and
 * summaries of row validation and paging. OnParametersSet seeds the client and outlet once from
 * the parameters. RefreshBulkOutletScope then narrows the outlets to that client and writes the
 * chosen ids, labels and business profile back onto the component. The scope change handlers
 * confirm first; on acceptance they clear rows, refresh scope and reload categories. Quick entry
 * text is parsed into rows and put ahead of existing rows.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Models;
using POS.Shared.Services;
using System.Net.Http.Json;
using System.Text.Json;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class ProductBulkImportDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter]
    public int? ClientTenantId { get; set; }

    [Parameter]
    public int? OutletId { get; set; }

    [Parameter]
    public bool IsSuperAdmin { get; set; }

    [Parameter]
    public bool IsSaving { get; set; }

    private ClientTenantDto? _selectedClient;
    private OutletDto? _selectedOutlet;
    /// <summary>
    /// Set after the first seeding so later parameter updates do not overwrite a client or outlet
    /// the user has since picked in the dialog.
    /// </summary>
    private bool _scopeInitialized;
    /// <summary>
    /// These counters change only when a scope change is declined, so the derived key strings
    /// change and anything keyed by them is rebuilt, dropping the rejected pick.
    /// </summary>
    private int _bulkClientScopeInputKey;
    private int _bulkOutletScopeInputKey;

    /// <summary>
    /// Both guides and the food flag are recomputed on each read from BusinessProfileCode, so they
    /// follow the profile RefreshBulkOutletScope copies from a newly chosen client.
    /// </summary>
    private ProductVariantProfileGuide VariantGuide => ProductVariantProfileGuide.For(BusinessProfileCode);
    private ProductCategoryProfileGuide CategoryGuide => ProductCategoryProfileGuide.For(BusinessProfileCode);
    private bool UsesFoodPreparation => IsFoodServiceProfile(BusinessProfileCode);
    private string BulkClientScopeComponentKey => $"bulk-client-scope-{_bulkClientScopeInputKey}";
    private string BulkOutletScopeComponentKey => $"bulk-outlet-scope-{_bulkOutletScopeInputKey}";
    /// <summary>
    /// Sample lines show the two shapes quick entry text takes: a name with one price, or a name
    /// with comma-separated variant:price pairs.
    /// </summary>
    private string QuickEntryPlaceholder => """
        Crispy Corn | 80
        Paneer Tikka | 220
        Chicken Biryani | Half:160, Full:280
        """;

    protected override void OnParametersSet()
    {
        if (!_scopeInitialized)
        {
            _selectedClient = ClientOptions.FirstOrDefault(client => client.Id == ClientTenantId);
            _selectedOutlet = OutletOptions.FirstOrDefault(outlet => outlet.Id == OutletId);
            RefreshBulkOutletScope();
            _scopeInitialized = true;
        }

        // The ??= keeps a tax rule already chosen across parameter updates; otherwise it takes the
        // default active rule, then any active rule.
        _defaultTaxRule ??= ActiveTaxRules.FirstOrDefault(rule => rule.IsDefault)
            ?? ActiveTaxRules.FirstOrDefault();
        // Keeps the current unit if it is still available, matched case-insensitively, and stores
        // the list's own casing, so "kg" becomes "Kg". Otherwise it takes the first available
        // code, and "Pc" only if the list is empty.
        _defaultUom = AvailableUoms.FirstOrDefault(uom =>
            string.Equals(uom.Code, _defaultUom, StringComparison.OrdinalIgnoreCase))?.Code
            ?? AvailableUoms.FirstOrDefault()?.Code
            ?? "Pc";
        // Runs after both defaults are resolved so draft state picks up the final tax rule.
        ApplyDefaultTaxRuleToDraftState();
    }

    private void RefreshBulkOutletScope()
    {
        // With no client selected, every outlet stays in scope, sorted by name.
        _scopeOutlets = OutletOptions
            .Where(outlet => _selectedClient is null || outlet.ClientTenantId == _selectedClient.Id)
            .OrderBy(outlet => outlet.Name)
            .ToList();
        // A previous outlet survives only if it belongs to the new scope. An outlet from another
        // client is replaced by the first outlet of the new client, or by null if that client has
        // none.
        _selectedOutlet = _selectedOutlet is null
            ? _scopeOutlets.FirstOrDefault()
            : _scopeOutlets.FirstOrDefault(outlet => outlet.Id == _selectedOutlet.Id)
                ?? _scopeOutlets.FirstOrDefault();
        // The outlet's own client wins over the selected client, so the two ids cannot disagree
        // while an outlet is chosen.
        ClientTenantId = _selectedOutlet?.ClientTenantId ?? _selectedClient?.Id;
        OutletId = _selectedOutlet?.Id;
        ClientLabel = _selectedClient is null
            ? "Assigned client"
            : FormatBulkClient(_selectedClient);
        OutletLabel = _selectedOutlet is null
            ? "Choose outlet"
            : FormatBulkOutlet(_selectedOutlet);
        // With no client, the previous profile code is kept rather than cleared.
        BusinessProfileCode = _selectedClient?.BusinessProfileCode ?? BusinessProfileCode;
    }

    private bool HasBulkDraftData()
    {
        // Zero prices and quantities count as empty, so a row with only zeros and blank text is
        // not draft data and needs no confirmation to discard.
        if (_bulkMatrixFirst.Values.Any(value => !string.IsNullOrWhiteSpace(value)) ||
            _bulkMatrixSecond.Values.Any(value => !string.IsNullOrWhiteSpace(value)))
        {
            return true;
        }

        return _rows.Any(row =>
            !string.IsNullOrWhiteSpace(row.Name) ||
            !string.IsNullOrWhiteSpace(row.CategoryPath) ||
            !string.IsNullOrWhiteSpace(row.BrandName) ||
            !string.IsNullOrWhiteSpace(row.CompanyName) ||
            !string.IsNullOrWhiteSpace(row.ProductCode) ||
            !string.IsNullOrWhiteSpace(row.UniversalBarcode) ||
            !string.IsNullOrWhiteSpace(row.HsnCode) ||
            !string.IsNullOrWhiteSpace(row.KitchenDepartment) ||
            row.SellingPrice > 0 ||
            row.PurchasePrice > 0 ||
            row.WholesalePrice > 0 ||
            row.SpecialPrice > 0 ||
            row.SalesCommissionPercent > 0 ||
            row.StockQuantity > 0 ||
            row.ReorderLevel > 0 ||
            row.ReorderQuantity > 0 ||
            row.IsQuickItem ||
            row.VariantRows.Any(variant => !string.IsNullOrWhiteSpace(variant.Name) || variant.SellingPrice > 0 || variant.PurchasePrice > 0));
    }

    private async Task<bool> ConfirmBulkScopeRefreshAsync(string scopeName, string destination)
    {
        // Nothing would be lost, so the scope change goes ahead without prompting.
        if (!HasBulkDraftData())
        {
            return true;
        }

        var parameters = new DialogParameters<ConfirmActionDialog>
        {
            { dialog => dialog.Title, "Refresh bulk product entry?" },
            { dialog => dialog.Message, $"Changing the {scopeName} to {destination} will clear all unsaved bulk rows and reload categories and defaults for the new outlet." },
            { dialog => dialog.ConfirmText, "Refresh and change" },
            { dialog => dialog.CancelText, "Keep current entry" },
            { dialog => dialog.Icon, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4V1L8 5l4 4V6c3.31 0 6 2.69 6 6 0 1.01-.25 1.97-.7 2.8l1.46 1.46C19.54 15.03 20 13.57 20 12c0-4.42-3.58-8-8-8zm0 14c-3.31 0-6-2.69-6-6 0-1.01.25-1.97.7-2.8L5.24 7.74C4.46 8.97 4 10.43 4 12c0 4.42 3.58 8 8 8v3l4-4-4-4v3z\"/>" },
            { dialog => dialog.IconColor, Color.Warning }
        };
        var result = await (await DialogService.ShowAsync<ConfirmActionDialog>(string.Empty, parameters, new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        })).Result;

        // Only an explicit confirm that returns true as its data allows the change. Closing with
        // the X button or returning any other data counts as a refusal.
        return result is { Canceled: false, Data: true };
    }

    private async Task OnBulkClientChangedAsync(ClientTenantDto? client)
    {
        // Re-selecting the current client is ignored so rows are not cleared needlessly.
        if (client is null || client.Id == _selectedClient?.Id)
            return;
        if (!await ConfirmBulkScopeRefreshAsync("client", FormatBulkClient(client)))
        {
            _bulkClientScopeInputKey++;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Rows are cleared before the scope changes. Nulling the outlet makes
        // RefreshBulkOutletScope pick the first outlet of the new client.
        ClearRows();
        _selectedClient = client;
        _selectedOutlet = null;
        RefreshBulkOutletScope();
        await ReloadBulkCategoriesAsync();
    }

    private async Task OnBulkOutletChangedAsync(OutletDto? outlet)
    {
        if (outlet is null || outlet.Id == _selectedOutlet?.Id)
            return;
        if (!await ConfirmBulkScopeRefreshAsync("outlet", FormatBulkOutlet(outlet)))
        {
            _bulkOutletScopeInputKey++;
            await InvokeAsync(StateHasChanged);
            return;
        }

        ClearRows();
        _selectedOutlet = outlet;
        // The client is realigned to the outlet's owner. If that client is not among the options,
        // the current client is kept.
        _selectedClient = ClientOptions.FirstOrDefault(client => client.Id == outlet.ClientTenantId) ?? _selectedClient;
        RefreshBulkOutletScope();
        await ReloadBulkCategoriesAsync();
    }

    private async Task ReloadBulkCategoriesAsync()
    {
        // Uses the ClientTenantId that RefreshBulkOutletScope has just written, so it must run
        // after the scope refresh.
        var result = await CategoriesApiClient.GetAllAsync(ClientTenantId);
        if (result.IsSuccess)
        {
            Categories = result.Data ?? [];
        }
        else
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to refresh categories for the selected outlet.", Severity.Error);
        }

        // The default category and the last result are reset even when the fetch fails, while the
        // old category list stays in place.
        _defaultCategory = null;
        _result = null;
    }

    /// <summary>
    /// A blank search returns every client. Matching runs on the same "Name (Code)" text shown to
    /// the user, and results are capped at 50.
    /// </summary>
    private Task<IEnumerable<ClientTenantDto>> SearchBulkClientsAsync(
        string? value, CancellationToken _) =>
        Task.FromResult(ClientOptions.Where(client =>
            string.IsNullOrWhiteSpace(value) ||
            FormatBulkClient(client).Contains(value, StringComparison.OrdinalIgnoreCase)).Take(50));

    private Task<IEnumerable<OutletDto>> SearchBulkOutletsAsync(
        string? value, CancellationToken _) =>
        Task.FromResult(_scopeOutlets.Where(outlet =>
            string.IsNullOrWhiteSpace(value) ||
            FormatBulkOutlet(outlet).Contains(value, StringComparison.OrdinalIgnoreCase)).Take(50));

    private static string FormatBulkClient(ClientTenantDto? client)
    {
        return client is null ? string.Empty : $"{client.Name} ({client.Code})";
    }

    private static string FormatBulkOutlet(OutletDto? outlet)
    {
        return outlet is null ? string.Empty : $"{outlet.Name} ({outlet.Code})";
    }

    /// <summary>
    /// Lists only leaf categories: active, in the current outlet when one is set, and with no
    /// active child anywhere in Categories. With Food and Food &gt; Snacks both active, only Snacks
    /// appears; if Snacks is inactive, Food becomes selectable.
    /// </summary>
    private IEnumerable<CategoryDto> FinalCategories => Categories
        .Where(category => category.IsActive)
        .Where(category => OutletId is null || category.OutletId == OutletId)
        .Where(category => !Categories.Any(child =>
            child.IsActive && child.ParentCategoryId == category.Id))
        .OrderBy(CategoryLabel);

    /// <summary>
    /// The built-in four units are used only when no units were supplied, and they pass through the
    /// same active filter and name sort.
    /// </summary>
    private IEnumerable<ProductUomDto> AvailableUoms => (Uoms.Count == 0
            ? new List<ProductUomDto>
            {
                new() { Name = "Piece", Code = "Pc", IsActive = true },
                new() { Name = "Kilogram", Code = "Kg", IsActive = true },
                new() { Name = "Litre", Code = "L", IsActive = true },
                new() { Name = "Box", Code = "Box", IsActive = true }
            }
            : Uoms)
        .Where(uom => uom.IsActive)
        .OrderBy(uom => uom.Name);

    /// <summary>
    /// Collapses duplicate active rules that share an identity, keeping the default one, then the
    /// most recently updated. Survivors are listed defaults first, then by GST percent and name.
    /// </summary>
    private IEnumerable<TaxRuleDto> ActiveTaxRules => TaxRules
        .Where(rule => rule.IsActive)
        .GroupBy(TaxRuleIdentity)
        .Select(group => group
            .OrderByDescending(rule => rule.IsDefault)
            .ThenByDescending(rule => rule.UpdatedAt)
            .First())
        .OrderByDescending(rule => rule.IsDefault)
        .ThenBy(rule => rule.GstPercent)
        .ThenBy(rule => rule.Name);

    private static string TaxRuleIdentity(TaxRuleDto rule)
    {
        // Name and type are trimmed and upper-cased, and the percents are formatted with up to
        // four decimals. So " gst " at 18.0000 and "GST" at 18 produce the same key.
        return $"{rule.Name.Trim().ToUpperInvariant()}|{rule.GstType.Trim().ToUpperInvariant()}|{rule.GstPercent:0.####}|{rule.CessPercent:0.####}";
    }

    private string PreviewSummary
    {
        get
        {
            if (_rows.Count == 0)
            {
                return "Add a row, then fill product name, category, and price.";
            }

            // While no validated row shows an error, only the ready count is given, and
            // unvalidated rows are left for the save click to check.
            if (!HasVisibleValidationErrors)
            {
                return $"{ValidRowCount} ready. Click Save Bulk Products to validate the remaining row(s).";
            }

            return $"{ValidRowCount} ready, {VisibleIssueCount} required";
        }
    }

    private string SaveReadinessText
    {
        get
        {
            if (_rows.Count == 0)
            {
                return "Add at least one product row before saving.";
            }

            if (CanSave)
            {
                return $"{_rows.Count} product row(s) ready to save.";
            }

            if (HasVisibleValidationErrors)
            {
                return $"Fix {VisibleIssueCount} required before saving. {FirstIssueText}";
            }

            return "Click Save Bulk Products to validate rows before saving.";
        }
    }

    private string FirstIssueText
    {
        get
        {
            // Reports the first error of the earliest row that has been validated; rows not yet
            // validated are skipped even if they have errors.
            foreach (var row in _rows)
            {
                if (!_validatedRows.Contains(row))
                {
                    continue;
                }

                var firstError = RowErrors(row).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(firstError))
                {
                    return $"Row {row.RowNumber}: {firstError}.";
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// CanSave checks every row, not only validated ones, so a row with hidden errors still blocks
    /// saving.
    /// </summary>
    private bool CanSave => _rows.Count > 0 && _rows.All(row => RowErrors(row).Count == 0);
    private int IssueCount => _rows.Sum(row => RowErrors(row).Count);
    /// <summary>
    /// Validated rows that have since been removed from _rows are skipped, so their errors no
    /// longer count.
    /// </summary>
    private int VisibleIssueCount => _validatedRows.Sum(row => _rows.Contains(row) ? RowErrors(row).Count : 0);
    private bool HasVisibleValidationErrors => _validatedRows.Any(row => _rows.Contains(row) && RowErrors(row).Count > 0);
    private int ValidRowCount => _rows.Count(row => RowErrors(row).Count == 0);
    private int VariantRowCount => _rows.Count(row => !string.IsNullOrWhiteSpace(row.Variants));
    /// <summary>
    /// Never below 1, so the page text reads "Page 1 of 1" with no rows. For example, 25 rows with
    /// a page size of 10 give 3 pages.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(_rows.Count / (double)_pageSize));
    private IEnumerable<ProductBulkImportRowDto> PagedRows => _rows.Skip(_pageIndex * _pageSize).Take(_pageSize);
    private string PageText => $"Page {Math.Min(_pageIndex + 1, TotalPages)} of {TotalPages}";
    private string PageRangeText
    {
        get
        {
            if (_rows.Count == 0)
            {
                return "No product rows yet";
            }

            // For example, page index 2 with a page size of 10 and 25 rows gives start 21 and end
            // min(30, 25) = 25.
            var start = _pageIndex * _pageSize + 1;
            var end = Math.Min(start + _pageSize - 1, _rows.Count);
            return $"Showing {start}-{end} of {_rows.Count} row(s)";
        }
    }

    private void AddQuickEntryRows()
    {
        // Line endings are normalised so Windows, old Mac and Unix text all split the same way.
        // Blank lines are dropped, and any line ParseQuickEntryLine rejects is skipped.
        var parsedRows = _quickEntryText
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(ParseQuickEntryLine)
            .Where(row => row is not null)
            .Cast<ProductBulkImportRowDto>()
            .ToList();
        if (parsedRows.Count == 0)
        {
            Snackbar.Add("Type at least one product line first.", Severity.Warning);
            return;
        }

        // The parsed rows are reversed and inserted at index 0, so they sit at the top in typed
        // order: lines A and B on rows X give A, B, X. Renumbering and the jump to page one follow
        // so the new rows are numbered and in view.
        _rows.InsertRange(0, parsedRows.AsEnumerable().Reverse());
        RenumberRows();
        _quickEntryText = string.Empty;
        _pageIndex = 0;
        Snackbar.Add($"{parsedRows.Count} product(s) added to preview.", Severity.Success);
    }
}
