/*
 * Holds the row-editing helpers of the bulk product import dialog. They parse quick-entry lines
 * into import rows, validate each row, match categories and tax rules from typed text, and manage
 * a row's variants. A row's variants take one of two forms: comma-separated text in Variants
 * ("name:selling" or "name:purchase:selling"), or the structured VariantRows list, and AddVariant
 * moves the text into the list. Shared dialog state feeds the validators and search callbacks, so
 * duplicate-barcode checks and suggestions cover every row: _rows, _expandedRows (keyed by row
 * number) and the bulk-combination sets and dictionaries (keyed by row instance). The combination
 * generator reads two option lists, validates them, appends their cross product as variants, then
 * clears that row's matrix state.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
namespace POS.Shared.Components.Dialogs
{
    public partial class ProductBulkImportDialog : ComponentBase
    {
        /// <summary>
        /// Parses "name | price-or-variants | category path" and returns null for a blank line. For
        /// example, "Paneer Tikka | 240 | Starters" gives a price of 240, and a category label if
        /// "Starters" matches. "Tea | Small:20,Large:30" keeps the variant text and sets a price of
        /// 0. Any parts after the third are ignored.
        /// </summary>
        private ProductBulkImportRowDto? ParseQuickEntryLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            var parts = line.Split('|', StringSplitOptions.TrimEntries);
            var row = CreateRowWithDefaults();
            row.Name = parts.ElementAtOrDefault(0)?.Trim() ?? string.Empty;
            var priceOrVariants = parts.ElementAtOrDefault(1)?.Trim() ?? string.Empty;
            // Any colon marks variant text, since variant entries use name:price. The row price is
            // set to zero so that pricing comes from the variants.
            if (priceOrVariants.Contains(':', StringComparison.Ordinal))
            {
                row.Variants = priceOrVariants;
                row.SellingPrice = 0m;
            }
            else
            {
                // Text that cannot be parsed becomes 0, and RowErrors then reports it unless the
                // row has variants.
                row.SellingPrice = ParseDecimal(priceOrVariants);
            }
            if (parts.Length > 2)
            {
                var path = parts[2];
                // An unmatched path leaves CategoryPath as CreateRowWithDefaults set it. A match
                // stores the canonical label, so a bare leaf name is saved as "Parent > Name".
                var category = CategoryForPath(path);
                if (category is not null)
                {
                    row.CategoryPath = CategoryLabel(category);
                }
            }
            ApplyDefaults(row, false);
            return row;
        }

        /// <summary>
        /// Removes "INR", "Rs" (any case, anywhere in the text) and commas before parsing, so "Rs
        /// 1,250" becomes "1250" and then 1250. Null, empty or unparseable text gives 0.
        /// </summary>
        private static decimal ParseDecimal(string value)
            => decimal.TryParse((value ?? string.Empty).Replace("INR", string.Empty, StringComparison.OrdinalIgnoreCase).Replace("Rs", string.Empty, StringComparison.OrdinalIgnoreCase).Replace(",", string.Empty).Trim(), out var parsed) ? parsed : 0m;

        /// <summary>
        /// Trims the value and compares it in lower case, so " NonVeg " maps to "Non Veg". Any
        /// unrecognised text, including empty, maps to "Not specified".
        /// </summary>
        private static string NormalizeFoodType(string value)
        {
            return value.Trim().ToLowerInvariant() switch
            {
                "veg" => "Veg",
                "non veg" or "nonveg" => "Non Veg",
                "egg" or "eggetarian" => "Eggetarian",
                _ => "Not specified"
            };
        }

        /// <summary>
        /// Returns all messages for the row, and an empty list means the row is valid. A price of
        /// zero or less is accepted only when variants exist in either form.
        /// </summary>
        private List<string> RowErrors(ProductBulkImportRowDto row)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(row.Name)) errors.Add("Product name required");
            if (string.IsNullOrWhiteSpace(row.CategoryPath)) errors.Add("Category required");
            else if (CategoryForPath(row.CategoryPath) is null) errors.Add("Category not found");
            if (row.SellingPrice <= 0m && !HasVariants(row)) errors.Add("Enter price or add variant with selling price");
            // Stops at the first variant with a missing name or price, so at most one of these two
            // messages is added.
            foreach (var variant in row.VariantRows)
            {
                if (string.IsNullOrWhiteSpace(variant.Name))
                {
                    errors.Add("Variant name required");
                    break;
                }

                if (variant.SellingPrice <= 0m)
                {
                    errors.Add("Variant selling price required");
                    break;
                }
            }
            // The range check comes first. Only an in-range rate, and only when active rules
            // exist, must match a rule exactly through TaxRuleForRow.
            if (row.TaxRate is < 0 or > 100) errors.Add("Tax must be 0-100");
            else if (ActiveTaxRules.Any() && TaxRuleForRow(row) is null) errors.Add("Choose tax rule");
            // The count covers every row and variant, including this one, so a count above 1 flags
            // every row that shares the barcode.
            if (!string.IsNullOrWhiteSpace(row.UniversalBarcode)
                && UniversalBarcodeUsageCount(row.UniversalBarcode) > 1)
            {
                errors.Add("Duplicate universal barcode in rows");
            }

            foreach (var variant in row.VariantRows.Where(variant => !string.IsNullOrWhiteSpace(variant.UniversalBarcode)))
            {
                if (UniversalBarcodeUsageCount(variant.UniversalBarcode) > 1)
                {
                    errors.Add("Duplicate variant universal barcode");
                    break;
                }
            }
            return errors;
        }

        /// <summary>
        /// Errors are shown only for rows already in _validatedRows, so rows not yet validated show
        /// no messages.
        /// </summary>
        private bool ShouldShowRowErrors(ProductBulkImportRowDto row, IReadOnlyCollection<string> errors)
            => errors.Count > 0 && _validatedRows.Contains(row);

        /// <summary>
        /// Counts trimmed matches, ignoring case, across all product barcodes and all variant
        /// barcodes. For example, "abc " on row 1 and "ABC" on a variant in row 3 give 2. A blank
        /// barcode always counts 0.
        /// </summary>
        private int UniversalBarcodeUsageCount(string? barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return 0;

            var normalized = barcode.Trim();
            return _rows.Count(row =>
                       string.Equals(row.UniversalBarcode?.Trim(), normalized, StringComparison.OrdinalIgnoreCase))
                   + _rows.SelectMany(row => row.VariantRows).Count(variant =>
                       string.Equals(variant.UniversalBarcode?.Trim(), normalized, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Matches either the full "Parent &gt; Name" label or only the name, both normalised. It
        /// returns the first match, so a bare name shared by two parents resolves to whichever
        /// comes first in FinalCategories.
        /// </summary>
        private CategoryDto? CategoryForPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var normalized = NormalizePath(path);
            return FinalCategories.FirstOrDefault(category =>
                string.Equals(NormalizePath(CategoryLabel(category)), normalized, StringComparison.OrdinalIgnoreCase)
                || string.Equals(NormalizePath(category.Name), normalized, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Drops empty segments, trims each one and upper-cases the result. For example, " Food
        /// &gt;&gt; Starters " becomes "FOOD&gt;STARTERS".
        /// </summary>
        private static string NormalizePath(string value)
            => string.Join(">", value.Split('>', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToUpperInvariant();

        private string CategoryLabel(CategoryDto category)
            => category is null ? string.Empty
                : !string.IsNullOrWhiteSpace(category.ParentCategoryName) ? $"{category.ParentCategoryName} > {category.Name}"
                : category.Name;

        private string CategorySummary(ProductBulkImportRowDto row)
        {
            var category = CategoryForPath(row.CategoryPath);
            return category is not null ? CategoryLabel(category) : "Choose category";
        }

        /// <summary>
        /// Expansion is keyed by RowNumber rather than by row instance.
        /// </summary>
        private bool IsRowExpanded(ProductBulkImportRowDto row)
            => _expandedRows.Contains(row.RowNumber);

        private void ShowVariantBuilder(ProductBulkImportRowDto row)
            => _expandedRows.Add(row.RowNumber);

        private void ToggleRowDetails(ProductBulkImportRowDto row)
        {
            // Add returns false when the number is already present, and then the row is collapsed
            // instead.
            if (!_expandedRows.Add(row.RowNumber))
            {
                _expandedRows.Remove(row.RowNumber);
            }
        }

        /// <summary>
        /// Matches on the name or the parent-qualified label, ignoring case. An empty query returns
        /// the first 80 categories in FinalCategories order.
        /// </summary>
        private Task<IEnumerable<CategoryDto>> SearchCategoriesAsync(string value, CancellationToken cancellationToken)
        {
            IEnumerable<CategoryDto> source = FinalCategories;

            if (!string.IsNullOrWhiteSpace(value))
            {
                source = source.Where(category =>
                    category.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                    || CategoryLabel(category).Contains(value, StringComparison.OrdinalIgnoreCase));
            }

            return Task.FromResult<IEnumerable<CategoryDto>>(source.Take(80));
        }

        /// <summary>
        /// Unlike the category search, a blank query returns no suggestions. Known suggestions and
        /// names already typed in rows are merged, de-duplicated ignoring case, sorted, filtered by
        /// substring and capped at 80.
        /// </summary>
        private Task<IEnumerable<string>> SearchProductNamesAsync(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Task.FromResult(Enumerable.Empty<string>());
            }

            var excelNames = _rows.Select(row => row.Name?.Trim()).Where(name => !string.IsNullOrWhiteSpace(name)).Cast<string>();

            var suggestions = ProductNameSuggestions.Concat(excelNames)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name)
                .Where(name => name.Contains(value, StringComparison.OrdinalIgnoreCase))
                .Take(80);

            return Task.FromResult(suggestions);
        }

        /// <summary>
        /// Searches the name, the GST type and the full label. An empty query returns the first 50
        /// active rules.
        /// </summary>
        private Task<IEnumerable<TaxRuleDto>> SearchTaxRulesAsync(string value, CancellationToken cancellationToken)
        {
            IEnumerable<TaxRuleDto> source = ActiveTaxRules;
            if (!string.IsNullOrWhiteSpace(value))
            {
                source = source.Where(rule => rule.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                    || rule.GstType.Contains(value, StringComparison.OrdinalIgnoreCase)
                    || TaxRuleLabel(rule).Contains(value, StringComparison.OrdinalIgnoreCase));
            }

            return Task.FromResult<IEnumerable<TaxRuleDto>>(source.Take(50));
        }

        /// <summary>
        /// For example, a rule "GST 5" of type "CGST + SGST" at 5% gives "GST 5 - CGST + SGST 5%",
        /// and a cess of 12.5 appends " + Cess 12.5%". Null means a manual 0% entry.
        /// </summary>
        private static string TaxRuleLabel(TaxRuleDto? rule)
            => rule is null ? "Manual / 0% GST" : $"{rule.Name} - {rule.GstType} {rule.GstPercent:0.##}%{(rule.CessPercent > 0 ? $" + Cess {rule.CessPercent:0.##}%" : string.Empty)}";

        private static string TaxRuleShortLabel(TaxRuleDto? rule)
            => rule is null ? string.Empty : $"{rule.Name} ({rule.GstPercent:0.##}%)";

        /// <summary>
        /// Rows store no rule reference, so the rule is found by the GST type (ignoring case) plus
        /// an exact GST percent and cess percent. The first matching rule wins.
        /// </summary>
        private TaxRuleDto? TaxRuleForRow(ProductBulkImportRowDto row)
            => ActiveTaxRules.FirstOrDefault(rule => string.Equals(rule.GstType, row.GstType, StringComparison.OrdinalIgnoreCase)
                && rule.GstPercent == row.TaxRate && rule.CessPercent == row.CessRate);

        /// <summary>
        /// Clearing the selection resets the row to CGST + SGST at 0% with no cess. This is also
        /// the state ApplyDefaultTaxRuleToDraftState looks for when it applies a default rule.
        /// </summary>
        private void OnRowTaxRuleChanged(ProductBulkImportRowDto row, TaxRuleDto? rule)
        {
            if (rule is null)
            {
                row.GstType = "CGST + SGST";
                row.TaxRate = 0;
                row.CessRate = 0;
                return;
            }

            ApplyTaxRule(row, rule);
        }

        private bool HasVariants(ProductBulkImportRowDto row)
            => row.VariantRows.Count > 0 || !string.IsNullOrWhiteSpace(row.Variants);

        private string VariantButtonText(ProductBulkImportRowDto row)
        {
            var count = VariantCount(row);
            return count == 0 ? "Add variants" : $"{count} variant(s)";
        }

        /// <summary>
        /// A non-empty VariantRows list takes precedence, and the text form is counted only when
        /// the list is empty.
        /// </summary>
        private int VariantCount(ProductBulkImportRowDto row)
            => row.VariantRows.Count > 0 ? row.VariantRows.Count : VariantParts(row).Count;

        /// <summary>
        /// For example, "Small:20, Large:15:30, :5, Medium" gives Small (0, 20), Large (15, 30) and
        /// Medium (0, 0). ":5" is dropped because its name is empty. With two fields the second is
        /// the selling price; with three, the second and third are the purchase and selling prices,
        /// and later fields are ignored.
        /// </summary>
        private List<BulkVariantDraft> VariantParts(ProductBulkImportRowDto row)
        {
            return string.IsNullOrWhiteSpace(row.Variants)
                ? new List<BulkVariantDraft>()
                : row.Variants.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(part =>
                    {
                        var parts = part.Split(':', StringSplitOptions.TrimEntries);
                        var name = parts.ElementAtOrDefault(0)?.Trim() ?? string.Empty;
                        var purchase = parts.Length > 2 ? ParseDecimal(parts[1]) : 0m;
                        var selling = parts.Length > 2 ? ParseDecimal(parts[2]) : parts.Length > 1 ? ParseDecimal(parts[1]) : 0m;
                        return string.IsNullOrWhiteSpace(name) ? null : new BulkVariantDraft(name, purchase, selling);
                    })
                    .Where(variant => variant is not null)
                    .Cast<BulkVariantDraft>()
                    .ToList();
        }

        private void AddVariant(ProductBulkImportRowDto row)
        {
            // On the first structural edit, text variants move into VariantRows with the first one
            // as default. The text is then cleared so HasVariants and VariantCount do not count
            // both forms.
            if (row.VariantRows.Count == 0 && !string.IsNullOrWhiteSpace(row.Variants))
            {
                foreach (var variant in VariantParts(row))
                {
                    row.VariantRows.Add(new ProductBulkImportVariantRowDto
                    {
                        Name = variant.Name,
                        PurchasePrice = variant.PurchasePrice,
                        SellingPrice = variant.SellingPrice,
                        IsDefault = row.VariantRows.Count == 0,
                        IsActive = true
                    });
                }
                row.Variants = string.Empty;
            }

            // The new blank variant goes to the top and is the default only when the list was
            // empty.
            row.VariantRows.Insert(0, new ProductBulkImportVariantRowDto
            {
                IsDefault = row.VariantRows.Count == 0,
                IsActive = true
            });
            // Pricing now lives on the variants, so the row price is reset.
            row.SellingPrice = 0m;
        }

        private bool IsBulkCombinationOpen(ProductBulkImportRowDto row) => _bulkCombinationRows.Contains(row);

        private string BulkMatrixFirst(ProductBulkImportRowDto row)
            => _bulkMatrixFirst.GetValueOrDefault(row, string.Empty);

        private string BulkMatrixSecond(ProductBulkImportRowDto row)
            => _bulkMatrixSecond.GetValueOrDefault(row, string.Empty);

        private string BulkMatrixError(ProductBulkImportRowDto row)
            => _bulkMatrixErrors.GetValueOrDefault(row, string.Empty);

        /// <summary>
        /// Editing either axis removes any error left over from the last attempt.
        /// </summary>
        private void SetBulkMatrixFirst(ProductBulkImportRowDto row, string value)
        {
            _bulkMatrixFirst[row] = value;
            _bulkMatrixErrors.Remove(row);
        }

        private void SetBulkMatrixSecond(ProductBulkImportRowDto row, string value)
        {
            _bulkMatrixSecond[row] = value;
            _bulkMatrixErrors.Remove(row);
        }

        /// <summary>
        /// Closing the panel discards its error but keeps the typed axis values.
        /// </summary>
        private void ToggleBulkCombinations(ProductBulkImportRowDto row)
        {
            if (!_bulkCombinationRows.Add(row))
            {
                _bulkCombinationRows.Remove(row);
                _bulkMatrixErrors.Remove(row);
            }
        }

        /// <summary>
        /// For example, "Red, Blue" and "S, M" give Red / S, Red / M, Blue / S and Blue / M. Each
        /// copies the row's purchase price, selling price and TrackStock. Names already on the row
        /// (ignoring case) are skipped, so running it again adds nothing. The first variant is the
        /// default only when the list was empty.
        /// </summary>
        private void GenerateBulkCombinations(ProductBulkImportRowDto row)
        {
            if (!TryValidateBulkCombinationAxes(
                    BulkMatrixFirst(row),
                    BulkMatrixSecond(row),
                    out var firstValues,
                    out var secondValues,
                    out var message))
            {
                _bulkMatrixErrors[row] = message;
                return;
            }

            var existing = row.VariantRows.Select(variant => variant.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var added = 0;
            foreach (var first in firstValues)
            {
                foreach (var second in secondValues)
                {
                    var combinationName = $"{first} / {second}";
                    if (existing.Add(combinationName))
                    {
                        row.VariantRows.Add(new ProductBulkImportVariantRowDto
                        {
                            Name = combinationName,
                            PurchasePrice = row.PurchasePrice,
                            SellingPrice = row.SellingPrice,
                            TrackStock = row.TrackStock,
                            IsDefault = row.VariantRows.Count == 0,
                            IsActive = true
                        });
                        added++;
                    }
                }
            }

            // This must come after the loop, which copies the row's selling price into each new
            // variant.
            row.SellingPrice = 0m;
            _bulkMatrixFirst.Remove(row);
            _bulkMatrixSecond.Remove(row);
            _bulkMatrixErrors.Remove(row);
            _bulkCombinationRows.Remove(row);
            Snackbar.Add(
                added > 0 ? $"Added {added} combination(s) to row {row.RowNumber}." : "Those combinations already exist in this row.",
                added > 0 ? Severity.Success : Severity.Info);
        }

        /// <summary>
        /// Runs the checks in order and returns false with the message of the first one that fails.
        /// Duplicates are checked on the raw input, because SplitBulkOptions has already
        /// de-duplicated the values, so "S, s" is rejected.
        /// </summary>
        private static bool TryValidateBulkCombinationAxes(
            string firstInput,
            string secondInput,
            out List<string> firstValues,
            out List<string> secondValues,
            out string message)
        {
            firstValues = SplitBulkOptions(firstInput);
            secondValues = SplitBulkOptions(secondInput);
            message = string.Empty;

            // This runs before the empty check, so "128.256" gets the period hint rather than a
            // generic message.
            if (ContainsBulkSuspiciousPeriodSeparator(firstInput) || ContainsBulkSuspiciousPeriodSeparator(secondInput))
            {
                message = "A period (.) is not a list separator. Use a comma, for example: 128, 256. For decimal measurements, include the unit, for example: 1.5kg.";
                return false;
            }

            if (firstValues.Count == 0 || secondValues.Count == 0)
            {
                message = "Enter at least one value in both fields.";
                return false;
            }

            if (HasBulkDuplicateOptions(firstInput) || HasBulkDuplicateOptions(secondInput))
            {
                message = "Remove duplicate values before creating combinations.";
                return false;
            }

            if (firstValues.Concat(secondValues).Any(value => value.Length > 50))
            {
                message = "Each option must be 50 characters or fewer.";
                return false;
            }

            // '/' is reserved because combination names join their two parts with " / ".
            if (firstValues.Concat(secondValues).Any(value => value.Contains('/')))
            {
                message = "Do not use '/' inside an option; it separates combination names.";
                return false;
            }

            // A 1 x 1 input gives 1 and is rejected, and 10 x 11 gives 110 and is rejected. Counts
            // from 2 to 100 pass.
            var combinationCount = firstValues.Count * secondValues.Count;
            if (combinationCount < 2)
            {
                message = "For one option, use Add one variant. Generate at least two combinations.";
                return false;
            }

            if (combinationCount > 100)
            {
                message = $"This would create {combinationCount} rows. Reduce it to 100 combinations or fewer.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Commas, semicolons and line breaks all separate options. Entries are trimmed, blanks are
        /// dropped and case-insensitive duplicates are merged.
        /// </summary>
        private static List<string> SplitBulkOptions(string value)
            => (value ?? string.Empty)
                .Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        private static bool HasBulkDuplicateOptions(string value)
        {
            var raw = (value ?? string.Empty)
                .Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return raw.Length != raw.Distinct(StringComparer.OrdinalIgnoreCase).Count();
        }

        /// <summary>
        /// A token containing a period passes only as number.number followed by one of the listed
        /// units. "1.5kg" and "2.5 ml" pass. "1.5", "v2.0" and "128. 256" (one token, since there
        /// is no comma) are flagged.
        /// </summary>
        private static bool ContainsBulkSuspiciousPeriodSeparator(string value)
            => (value ?? string.Empty)
                .Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(token => token.Contains('.')
                              && !System.Text.RegularExpressions.Regex.IsMatch(
                                  token,
                                  @"^\d+\.\d+\s*(?:mg|g|kg|ml|l|cm|mm|m|inch|in|ft)$",
                                  System.Text.RegularExpressions.RegexOptions.IgnoreCase));

        private void RemoveVariant(ProductBulkImportRowDto row, ProductBulkImportVariantRowDto variant)
        {
            row.VariantRows.Remove(variant);
            // If the removed variant was the default, the first remaining one becomes the default.
            // An empty list keeps no default.
            if (row.VariantRows.Count > 0 && row.VariantRows.All(item => !item.IsDefault))
            {
                row.VariantRows[0].IsDefault = true;
            }
        }

        /// <summary>
        /// Setting true makes this variant, compared by reference, the only default. Setting false
        /// just clears it, which can leave the row with no default.
        /// </summary>
        private void SetDefaultVariant(ProductBulkImportRowDto row, ProductBulkImportVariantRowDto variant, bool value)
        {
            if (!value)
            {
                variant.IsDefault = false;
                return;
            }

            foreach (var item in row.VariantRows)
            {
                item.IsDefault = ReferenceEquals(item, variant);
            }
        }

        /// <summary>
        /// Merges four sources, de-duplicates them ignoring case and sorts them. A blank query
        /// returns the first 50 names alphabetically.
        /// </summary>
        private Task<IEnumerable<string>> SearchVariantNamesAsync(string value, CancellationToken cancellationToken)
        {
            IEnumerable<string> suggestions = VariantNames
                .Concat(VariantGuide.Suggestions)
                .Concat(VariantNameSuggestions)
                .Concat(_rows.SelectMany(row => row.VariantRows).Select(variant => variant.Name).Where(name => !string.IsNullOrWhiteSpace(name)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name);

            if (!string.IsNullOrWhiteSpace(value))
            {
                suggestions = suggestions.Where(name => name.Contains(value, StringComparison.OrdinalIgnoreCase));
            }

            return Task.FromResult(suggestions.Take(50));
        }

        /// <summary>
        /// Offers the configured departments plus any already typed in rows. A blank query returns
        /// the first 50.
        /// </summary>
        private Task<IEnumerable<string>> SearchKitchenDepartmentsAsync(string value, CancellationToken cancellationToken)
        {
            IEnumerable<string> suggestions = KitchenDepartmentOptions
                .Concat(_rows.Select(row => row.KitchenDepartment).Where(department => !string.IsNullOrWhiteSpace(department)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(department => department);

            if (!string.IsNullOrWhiteSpace(value))
            {
                suggestions = suggestions.Where(department => department.Contains(value, StringComparison.OrdinalIgnoreCase));
            }

            return Task.FromResult(suggestions.Take(50));
        }

        private void OnDefaultCategoryChanged(CategoryDto? category)
        {
            // Only the stored default changes here, and existing rows keep their categories.
            _defaultCategory = category;
        }

        private void OnDefaultTaxRuleChanged(TaxRuleDto? rule)
        {
            _defaultTaxRule = rule;
            ApplyDefaultTaxRuleToDraftState();
        }

        /// <summary>
        /// A null default changes nothing. Otherwise the rule goes only to rows that still look
        /// untaxed (a rate of 0 or less and type CGST + SGST, ignoring case), so rows with their
        /// own rate or type keep it.
        /// </summary>
        private void ApplyDefaultTaxRuleToDraftState()
        {
            if (_defaultTaxRule is null)
            {
                return;
            }

            foreach (var row in _rows.Where(row =>
                         row.TaxRate <= 0
                         && string.Equals(
                             row.GstType,
                             "CGST + SGST",
                             StringComparison.OrdinalIgnoreCase)))
            {
                ApplyTaxRule(row, _defaultTaxRule);
            }
        }
    }
}
