/*
 * Holds the editable state of the bulk product import dialog: a list of draft rows, several side
 * collections keyed by row object, default values that get stamped onto rows, and paging over the
 * row list. New rows are inserted at the top and renumbered so that the newest row has the highest
 * number. Save trims names, records every row that has errors, and jumps to the page of the first
 * failing row. When no row has errors, Save instead closes the dialog with a freshly built
 * request. Cancel closes at once when there is no draft data, and otherwise waits for a
 * confirmation dialog.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class ProductBulkImportDialog
{
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private CategoriesApiClient CategoriesApiClient { get; set; } = null!;
    [Parameter] public string ClientLabel { get; set; } = "Selected client";
    [Parameter] public string OutletLabel { get; set; } = "Selected outlet";
    [Parameter] public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    [Parameter] public List<string> VariantNames { get; set; } = [];
    [Parameter] public List<ClientTenantDto> ClientOptions { get; set; } = [];
    [Parameter] public List<OutletDto> OutletOptions { get; set; } = [];
    [Parameter] public List<CategoryDto> Categories { get; set; } = [];
    [Parameter] public List<ProductUomDto> Uoms { get; set; } = [];
    [Parameter] public List<TaxRuleDto> TaxRules { get; set; } = [];
    private List<OutletDto> _scopeOutlets = [];

    /// <summary>
    /// Newest rows come first, and RenumberRows gives them descending RowNumber values, so the top
    /// row always carries the count.
    /// </summary>
    private readonly List<ProductBulkImportRowDto> _rows = [];
    /// <summary>
    /// These collections are keyed by the row object itself, so RemoveRow and ClearRows must purge
    /// each of them alongside _rows, or stale entries outlive their row.
    /// </summary>
    private readonly HashSet<ProductBulkImportRowDto> _bulkCombinationRows = [];
    private readonly Dictionary<ProductBulkImportRowDto, string> _bulkMatrixFirst = [];
    private readonly Dictionary<ProductBulkImportRowDto, string> _bulkMatrixSecond = [];
    private readonly Dictionary<ProductBulkImportRowDto, string> _bulkMatrixErrors = [];
    private string _quickEntryText = string.Empty;
    /// <summary>
    /// Cleared on every renumber, because inserting or removing rows shifts numbers and any stored
    /// integer would then point at a different row.
    /// </summary>
    private readonly HashSet<int> _expandedRows = [];

    private ProductBulkImportResultDto? _result;
    /// <summary>
    /// Despite its name, Save fills this set with the rows that failed validation on the last
    /// attempt, not the ones that passed.
    /// </summary>
    private readonly HashSet<ProductBulkImportRowDto> _validatedRows = [];
    private string _defaultFoodType = "Not specified";
    private string _defaultUom = "Pc";
    private string _defaultKitchenDepartment = string.Empty;
    private string _defaultHsnCode = string.Empty;
    private bool _defaultTrackStock = true;
    private CategoryDto? _defaultCategory;
    private TaxRuleDto? _defaultTaxRule;
    private bool _defaultQuickItem;
    /// <summary>
    /// Starts at the first option, 5 rows per page.
    /// </summary>
    private int _pageSize = PageSizeOptions[0];
    /// <summary>
    /// Zero-based page index, kept in range by ClampPage after anything that can shrink the page
    /// count.
    /// </summary>
    private int _pageIndex;
    private static readonly int[] PageSizeOptions = [5, 10, 20, 50];
    private static readonly string[] FoodTypeOptions = ["Not specified", "Veg", "Non Veg", "Eggetarian"];
    private static readonly string[] ProductNameSuggestions =
    [
        "Paneer Tikka", "Crispy Corn", "Masala Dosa", "Chicken Biryani", "Mutton Biryani",
        "Butter Chicken", "Chicken 65", "Tandoori Chicken", "Veg Fried Rice", "Chicken Fried Rice",
        "Schezwan Noodles", "Cold Coffee", "Fresh Lime Soda", "Gulab Jamun", "Chocolate Brownie"
    ];
    private static readonly string[] VariantNameSuggestions =
    [
        "Half", "Full", "Small", "Medium", "Large", "Regular", "Family Pack", "250g", "500g", "1kg",
        "Single", "Double", "Plate", "Combo"
    ];
    private static readonly string[] KitchenDepartmentOptions =
    [
        "Bakery", "Bar Dept", "Beverage", "Beverages", "Chats", "Chinese", "Continental", "Counter",
        "Dairy", "Food Kitchen", "Indian", "Italian", "Kerala Spl", "Kitchen", "Non Veg", "Pantry", "Snacks"
    ];

    private sealed record BulkVariantDraft(string Name, decimal PurchasePrice, decimal SellingPrice);
    /// <summary>
    /// Copies the rule's GST type, GST percent and cess percent onto the row, replacing whatever
    /// tax values it had.
    /// </summary>
    private static void ApplyTaxRule(ProductBulkImportRowDto row, TaxRuleDto rule)
    {
        row.GstType = rule.GstType;
        row.TaxRate = rule.GstPercent;
        row.CessRate = rule.CessPercent;
    }

    /// <summary>
    /// Refuses to run without a default category, because this path overwrites the category,
    /// quick-item flag and stock tracking on every existing row.
    /// </summary>
    private void ApplyDefaultsToRows()
    {
        if (_defaultCategory is null)
        {
            Snackbar.Add("Choose a selling category first.", Severity.Warning);
            return;
        }

        foreach (var row in _rows)
            ApplyDefaults(row, overwriteCategory: true);
    }

    /// <summary>
    /// Fills only blank fields, and treats a "Not specified" food type as blank. Category and flags
    /// change only when overwriteCategory is true. The tax rule applies only when TaxRate is zero
    /// or negative, so a row with an explicit rate such as 5 keeps it.
    /// </summary>
    private void ApplyDefaults(ProductBulkImportRowDto row, bool overwriteCategory = false)
    {
        if (string.IsNullOrWhiteSpace(row.FoodType) || row.FoodType == "Not specified") row.FoodType = _defaultFoodType;
        if (string.IsNullOrWhiteSpace(row.Uom)) row.Uom = _defaultUom;
        if (string.IsNullOrWhiteSpace(row.KitchenDepartment)) row.KitchenDepartment = _defaultKitchenDepartment;
        if (string.IsNullOrWhiteSpace(row.HsnCode)) row.HsnCode = _defaultHsnCode;
        if (overwriteCategory)
        {
            if (_defaultCategory is not null) row.CategoryPath = CategoryLabel(_defaultCategory);
            row.IsQuickItem = _defaultQuickItem;
            row.TrackStock = _defaultTrackStock;
        }

        if (_defaultTaxRule is not null && row.TaxRate <= 0)
            ApplyTaxRule(row, _defaultTaxRule);
    }

    private void AddBlankRow()
    {
        // Inserting at index 0 puts the new row on the first page, which is why the page is reset
        // to 0.
        _rows.Insert(0, CreateRowWithDefaults());
        RenumberRows();
        _pageIndex = 0;
        Snackbar.Add("Empty product row added. Fill product name and price.", Severity.Info);
    }

    private void AddFiveRows()
    {
        // All five are inserted before a single renumber; the rows end up numbered from Count down
        // to 1.
        for (var index = 0; index < 5; index++)
            _rows.Insert(0, CreateRowWithDefaults());
        RenumberRows();
        _pageIndex = 0;
    }

    private ProductBulkImportRowDto CreateRowWithDefaults()
    {
        // Starts at 0 as a placeholder, because the caller renumbers the row after inserting it.
        var row = new ProductBulkImportRowDto
        {
            RowNumber = 0,
            FoodType = _defaultFoodType,
            Uom = _defaultUom,
            GstType = "CGST + SGST",
            KitchenDepartment = _defaultKitchenDepartment,
            HsnCode = _defaultHsnCode,
            IsQuickItem = _defaultQuickItem,
            TrackStock = _defaultTrackStock,
            IsActive = true
        };
        // Most fields are already set above, so the main effect is adding the default tax rule,
        // which replaces the "CGST + SGST" type when the rate is not above zero.
        ApplyDefaults(row);
        return row;
    }

    private void RemoveRow(ProductBulkImportRowDto row)
    {
        _rows.Remove(row);
        _validatedRows.Remove(row);
        _bulkCombinationRows.Remove(row);
        _bulkMatrixFirst.Remove(row);
        _bulkMatrixSecond.Remove(row);
        _bulkMatrixErrors.Remove(row);
        // Renumber first, then clamp, because removing the only row on the last page would leave
        // _pageIndex past the end.
        RenumberRows(); ClampPage();
    }

    private void ClearRows()
    {
        // Drops the previous result together with the rows, so nothing from an earlier attempt
        // remains.
        _rows.Clear(); _result = null;
        _expandedRows.Clear();
        _validatedRows.Clear();
        _bulkCombinationRows.Clear();
        _bulkMatrixFirst.Clear();
        _bulkMatrixSecond.Clear();
        _bulkMatrixErrors.Clear();
        _pageIndex = 0;
    }

    /// <summary>
    /// Example: with three rows the list becomes 3, 2, 1 from top to bottom; expanded markers are
    /// dropped since they no longer match.
    /// </summary>
    private void RenumberRows()
    {
        _expandedRows.Clear();
        for (var index = 0; index < _rows.Count; index++)
            _rows[index].RowNumber = _rows.Count - index;
    }

    /// <summary>
    /// Any size not in PageSizeOptions falls back to 5, and the view returns to the first page.
    /// </summary>
    private void OnPageSizeChanged(int value) { _pageSize = PageSizeOptions.Contains(value) ? value : PageSizeOptions[0]; _pageIndex = 0; ClampPage(); }
    /// <summary>
    /// The upper bound is checked first, so when TotalPages is 0 the index briefly becomes -1 and
    /// the second check lifts it back to 0.
    /// </summary>
    private void ClampPage() { if (_pageIndex >= TotalPages) _pageIndex = TotalPages - 1; if (_pageIndex < 0) _pageIndex = 0; }
    private void FirstPage() => _pageIndex = 0;
    private void PreviousPage() { if (_pageIndex > 0) _pageIndex--; }
    private void NextPage() { if (_pageIndex < TotalPages - 1) _pageIndex++; }
    /// <summary>
    /// With no pages this sets -1, which ClampPage corrects to 0.
    /// </summary>
    private void LastPage() { _pageIndex = TotalPages - 1; ClampPage(); }

    private void Save()
    {
        _result = null;
        foreach (var row in _rows)
        {
            // Names are trimmed before validation, so a name made only of spaces becomes empty and
            // is checked as empty.
            NormalizeRow(row);
        }

        _validatedRows.Clear();
        // Rebuilt from scratch on each save, so rows fixed since the last attempt drop out of the
        // set.
        foreach (var invalidRow in _rows.Where(row => RowErrors(row).Count > 0))
            _validatedRows.Add(invalidRow);
        if (_validatedRows.Count > 0)
        {
            var firstMissingRow = _rows.First(row => _validatedRows.Contains(row));
            // Example: if the first failing row is at index 12 with a page size of 5, integer
            // division gives 12 / 5 = 2, the third page.
            _pageIndex = Math.Max(0, _rows.IndexOf(firstMissingRow) / _pageSize);
            Snackbar.Add(SaveReadinessText, Severity.Warning);
            return;
        }

        // Builds new row and variant objects rather than returning the live ones. When the profile
        // does not use food preparation, food type is sent as "Not specified" and kitchen
        // department as empty, whatever the user entered.
        MudDialog.Close(DialogResult.Ok(new ProductBulkImportRequestDto
        {
            ClientTenantId = ClientTenantId,
            OutletId = OutletId,
            Rows = [.. _rows.Select(row => new ProductBulkImportRowDto
                {
                    RowNumber = row.RowNumber,
                    Name = row.Name.Trim(),
                    CategoryPath = row.CategoryPath,
                    BrandName = row.BrandName,
                    CompanyName = row.CompanyName,
                    ProductCode = row.ProductCode,
                    FoodType = UsesFoodPreparation ? row.FoodType : "Not specified",
                    KitchenDepartment = UsesFoodPreparation ? row.KitchenDepartment : string.Empty,
                    Uom = row.Uom,
                    HsnCode = row.HsnCode,
                    GstType = row.GstType,
                    PurchasePrice = row.PurchasePrice,
                    SellingPrice = row.SellingPrice,
                WholesalePrice = row.WholesalePrice,
                SpecialPrice = row.SpecialPrice,
                    TaxRate = row.TaxRate,
                    CessRate = row.CessRate,
                    SalesCommissionPercent = row.SalesCommissionPercent,
                    TrackStock = row.TrackStock,
                    StockQuantity = row.StockQuantity,
                    ReorderLevel = row.ReorderLevel,
                    ReorderQuantity = row.ReorderQuantity,
                    ExpiryAlertDays = row.ExpiryAlertDays,
                    IsQuickItem = row.IsQuickItem,
                    IsActive = row.IsActive,
                    UniversalBarcode = row.UniversalBarcode,
                    Variants = row.Variants,
                    VariantRows = [.. row.VariantRows.Select(variant => new ProductBulkImportVariantRowDto
                    {
                        Name = variant.Name,
                        UniversalBarcode = variant.UniversalBarcode,
                        PurchasePrice = variant.PurchasePrice,
                        SellingPrice = variant.SellingPrice,
                        TrackStock = variant.TrackStock,
                        StockQuantity = variant.StockQuantity,
                        ReorderLevel = variant.ReorderLevel,
                        IsDefault = variant.IsDefault,
                        IsActive = variant.IsActive
                    })]
                })]
        }));
    }

    private async Task RequestCancelAsync()
    {
        // With nothing entered there is nothing to lose, so the dialog closes without asking.
        if (!HasBulkDraftData())
        {
            MudDialog.Cancel();
            return;
        }

        var parameters = new DialogParameters<ConfirmActionDialog>
        {
            { dialog => dialog.Title, "Discard bulk product entry?" },
            { dialog => dialog.Message, "Unsaved product rows or variants are present. Closing now will discard everything entered in this bulk session." },
            { dialog => dialog.ConfirmText, "Discard and close" },
            { dialog => dialog.CancelText, "Continue editing" },
            { dialog => dialog.Icon, Icons.Material.Outlined.WarningAmber },
            { dialog => dialog.IconColor, Color.Warning },
            { dialog => dialog.ConfirmColor, Color.Error }
        };
        // The close button, backdrop click and Escape are all disabled, so the user must pick one
        // of the two buttons.
        var options = new DialogOptions
        {
            CloseButton = false,
            BackdropClick = false,
            CloseOnEscapeKey = false,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };
        var dialog = await DialogService.ShowAsync<ConfirmActionDialog>(string.Empty, parameters, options);
        var result = await dialog.Result;
        // Closes only on an explicit confirmation carrying true; a null result or a cancel leaves
        // the bulk session open.
        if (result is not null && !result.Canceled && result.Data is true)
            MudDialog.Cancel();
    }

    private static bool IsFoodServiceProfile(string? profileCode)
    {
        // Trims and upper-cases the code, so " bakery " matches; a null code yields null and the
        // method returns false.
        var code = profileCode?.Trim().ToUpperInvariant();
        return code == "RESTAURANT_CAFE" || code == "BAKERY";
    }

    /// <summary>
    /// A null name becomes empty, and any other name loses its leading and trailing whitespace.
    /// </summary>
    private static void NormalizeRow(ProductBulkImportRowDto row) => row.Name = row.Name?.Trim() ?? string.Empty;
}
