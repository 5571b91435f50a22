/*
 * Headline dashboard totals: sales amount and counts of orders, customers and low-stock items.
 */
namespace POS.Shared.Dtos;

public class DashboardSummaryDto
{
    public decimal TotalSales { get; set; }
    public int TotalOrders { get; set; }
    public int TotalCustomers { get; set; }
    public int LowStockCount { get; set; }
}
