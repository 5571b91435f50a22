/*
 * Carries profit-and-loss and operating-expense data as plain property bags with no logic of their
 * own. Per-product lines and per-category roll-ups share the same four money fields: net revenue,
 * cost of goods sold, gross profit and margin percent. Expense category summaries appear inside
 * OperatingExpenseSummaryDto and again, through an empty subclass, as
 * ProfitLossExpenseCategoryDto. Expense records come in three shapes: a read model with outlet
 * name and total, an upsert input without either, and a list result that pairs a page of items
 * with a count and a summary.
 */
namespace POS.Shared.Dtos;

public class ProfitLossCategoryDto
{
    public string CategoryName { get; set; } = string.Empty;
    public decimal NetRevenue { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal MarginPercent { get; set; }
}

public class ProfitLossLineDto
{
    public int ProductId { get; set; }
    /// <summary>
    /// ProductVariantId and VariantName are nullable, so a line can describe a product with no
    /// variant, while ProductId and ProductName are always present.
    /// </summary>
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal NetRevenue { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal MarginPercent { get; set; }
}

/// <summary>
/// Adds no members, so it has exactly the fields of OperatingExpenseCategorySummaryDto; it only
/// gives the profit-and-loss use its own type name.
/// </summary>
public class ProfitLossExpenseCategoryDto : OperatingExpenseCategorySummaryDto
{
}

public class OperatingExpenseSummaryDto
{
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public int Count { get; set; }
    /// <summary>
    /// Starts as an empty list, so a summary with no categories holds an empty collection rather
    /// than null and callers can add to it without a null check.
    /// </summary>
    public List<OperatingExpenseCategorySummaryDto> Categories { get; set; } = new();
}

public class OperatingExpenseCategorySummaryDto
{
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public int Count { get; set; }
}

public class OperatingExpenseDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
}

/// <summary>
/// Unlike OperatingExpenseDto it has no OutletName and no TotalAmount, so those two values cannot
/// be supplied through this shape; Id is a plain int that defaults to 0.
/// </summary>
public class OperatingExpenseUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
}

public class OperatingExpenseListResultDto
{
    public List<OperatingExpenseDto> Items { get; set; } = new();
    /// <summary>
    /// TotalCount is kept apart from Items, so it can report more records than the page held in
    /// Items.
    /// </summary>
    public int TotalCount { get; set; }
    public OperatingExpenseSummaryDto Summary { get; set; } = new();
}

public class OperatingExpenseFilterDto
{
    public string? Category { get; set; }
    public string? Search { get; set; }
    /// <summary>
    /// Take, PageNumber and PageSize are non-nullable ints that default to 0; nothing in this class
    /// relates them to one another.
    /// </summary>
    public int Take { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    /// <summary>
    /// OutletId and the two dates are nullable, so a caller can leave them without a value, unlike
    /// the paging fields, which always hold a number.
    /// </summary>
    public int? OutletId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}
