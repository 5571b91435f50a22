/*
 * Backs the product create/edit dialog. The caller passes in a ProductUpsertDto and the lookup
 * lists it needs. The dialog edits Model in place and closes with that same Model as the Ok
 * result, but only after the form validates. At start, _outletId is taken from the outlet of the
 * product's current category, or from SelectedOutletId, and it decides which categories are
 * offered. Changing the outlet clears a category that belongs to another outlet. The tax picker
 * finds the active rule whose GST type, rate and cess all match Model, and picking a rule copies
 * those three values back into Model.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Models;

namespace POS.Shared.Components.Dialogs;

public partial class ProductEditDialog
{
    private static readonly string[] FoodTypeOptions = ["Not specified", "Veg", "Non Veg", "Eggetarian"];

    /// <summary>
    /// Cascaded by MudBlazor's dialog provider; SaveAsync and Cancel close the dialog through this
    /// instance.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public ProductUpsertDto Model { get; set; } = new();
    [Parameter] public List<CategoryDto> Categories { get; set; } = [];
    [Parameter] public List<ClientTenantDto> ClientOptions { get; set; } = [];
    [Parameter] public List<OutletDto> OutletOptions { get; set; } = [];
    [Parameter] public int SelectedOutletId { get; set; }
    [Parameter] public bool IsSuperAdmin { get; set; }
    [Parameter] public List<string> VariantNames { get; set; } = [];
    [Parameter] public List<ProductUomDto> Uoms { get; set; } = [];
    [Parameter] public List<TaxRuleDto> TaxRules { get; set; } = [];
    [Parameter] public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";

    private MudForm _form = null!;
    private int _outletId;

    /// <summary>
    /// Both guides are looked up again on every access from BusinessProfileCode, so a changed
    /// profile code shows at once.
    /// </summary>
    private ProductVariantProfileGuide VariantGuide => ProductVariantProfileGuide.For(BusinessProfileCode);
    private ProductCategoryProfileGuide CategoryGuide => ProductCategoryProfileGuide.For(BusinessProfileCode);
    /// <summary>
    /// Trimming and upper-casing lets " bakery " match. A null code makes the whole expression
    /// null, which fails the pattern and gives false.
    /// </summary>
    private bool UsesFoodPreparation => BusinessProfileCode?.Trim().ToUpperInvariant() is "RESTAURANT_CAFE" or "BAKERY";
    /// <summary>
    /// Null when no client option has the model's ClientTenantId.
    /// </summary>
    private ClientTenantDto? SelectedClient => ClientOptions.FirstOrDefault(client => client.Id == Model.ClientTenantId);

    /// <summary>
    /// A zero, negative or null ClientTenantId lists every outlet; a positive one lists only that
    /// client's outlets.
    /// </summary>
    private IEnumerable<OutletDto> ScopeOutlets => OutletOptions
        .Where(outlet => Model.ClientTenantId is not > 0 || outlet.ClientTenantId == Model.ClientTenantId)
        .OrderBy(outlet => outlet.Name);

    /// <summary>
    /// Offers only leaf categories: active ones in the current outlet that have no active child.
    /// For example, Drinks (1) with an active child Hot (2) lists only Hot. The category already on
    /// the model is always kept, even if it is inactive or in another outlet, so the select can
    /// still show it. Each candidate scans the whole list for children.
    /// </summary>
    private IEnumerable<CategoryDto> FinalCategories => Categories
        .Where(category => category.Id == Model.CategoryId
            || (category.IsActive
                && category.OutletId == _outletId
                && !Categories.Any(child => child.IsActive && child.ParentCategoryId == category.Id)))
        .OrderBy(CategoryLabel);

    /// <summary>
    /// Matching uses exact decimal equality on both rates and ignores case on the type. A model
    /// with rate 18 and cess 0 matches only an active rule with exactly 18 and 0; with no match the
    /// result is null.
    /// </summary>
    private TaxRuleDto? SelectedTaxRule => TaxRules.FirstOrDefault(rule =>
        rule.IsActive
        && string.Equals(rule.GstType, Model.GstType, StringComparison.OrdinalIgnoreCase)
        && rule.GstPercent == Model.TaxRate
        && rule.CessPercent == Model.CessRate);

    protected override void OnInitialized()
    {
        // If the category is missing or has a null OutletId, SelectedOutletId is used.
        _outletId = Categories.FirstOrDefault(category => category.Id == Model.CategoryId)?.OutletId ?? SelectedOutletId;
    }

    /// <summary>
    /// With a parent the label reads "Parent &gt; Child", for example "Beverages &gt; Tea"; without
    /// one it is just the name.
    /// </summary>
    private static string CategoryLabel(CategoryDto category) =>
        string.IsNullOrWhiteSpace(category.ParentCategoryName) ? category.Name : $"{category.ParentCategoryName} > {category.Name}";

    private void OnOutletChanged(int outletId)
    {
        _outletId = outletId;
        // A missing category, or one with a null outlet, also counts as a mismatch, so CategoryId
        // is reset to 0 and the user has to pick again from the new outlet's leaves.
        if (Categories.FirstOrDefault(category => category.Id == Model.CategoryId)?.OutletId != outletId)
        {
            Model.CategoryId = 0;
        }
    }

    private void ApplyTaxRule(TaxRuleDto? rule)
    {
        // A null rule leaves the current GST type and rates untouched.
        if (rule is null)
        {
            return;
        }

        Model.GstType = rule.GstType;
        Model.TaxRate = rule.GstPercent;
        Model.CessRate = rule.CessPercent;
    }

    private void AddVariant()
    {
        // A new variant copies the product's TrackStock. Only the first variant added to an empty
        // list becomes the default.
        Model.Variants.Add(new ProductVariantUpsertDto
        {
            TrackStock = Model.TrackStock,
            IsDefault = Model.Variants.Count == 0,
            IsActive = true
        });
    }

    private void SetDefaultVariant(ProductVariantUpsertDto variant)
    {
        foreach (var item in Model.Variants)
        {
            // Compares by reference, so only the passed instance ends up as default and all the
            // others are cleared.
            item.IsDefault = item == variant;
        }
    }

    private Task<IEnumerable<string>> SearchVariantNamesAsync(string? value, CancellationToken cancellationToken)
    {
        // Joins the caller's names with the profile suggestions and removes duplicates ignoring
        // case, keeping the first spelling, so caller names win. An empty or blank query matches
        // every name, and at most 50 are returned.
        var names = VariantNames
            .Concat(VariantGuide.Suggestions)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(name => string.IsNullOrWhiteSpace(value) || name.Contains(value, StringComparison.OrdinalIgnoreCase));
        return Task.FromResult(names.Take(50));
    }

    private async Task SaveAsync()
    {
        // Validation has to finish before IsValid is read, because IsValid reflects the last
        // validation run.
        await _form.ValidateAsync();
        if (!_form.IsValid) return;
        // Returns the same Model instance that was edited, not a copy.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel() => MudDialog.Cancel();
}
