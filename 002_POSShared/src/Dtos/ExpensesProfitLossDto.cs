namespace POS.Shared.Dtos;

public class ProfitLossCategoryDto
{
    public string CategoryName { get; set; } = string.Empty;
    public decimal NetRevenue { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal MarginPercent { get; set; }
}

public class OperatingExpenseSummaryDto
{
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public int Count { get; set; }
    public List<OperatingExpenseCategorySummaryDto> Categories { get; set; } = new();
}
