/*
 * Holds owner dashboard figures: sales and order counts split into dine-in, delivery and
 * take-away, outlet and table counts, taxes, discounts and a list of dated trend points. Money
 * values are decimals and counts are ints.
 */
namespace POS.Shared.Dtos;

public class OwnerDashboardDto
{
    public decimal TotalSales { get; set; }
    public decimal DineInSales { get; set; }
    public decimal DeliverySales { get; set; }
    public decimal TakeAwaySales { get; set; }
    public int TotalOrders { get; set; }
    public int DineInOrders { get; set; }
    public int DeliveryOrders { get; set; }
    public int TakeAwayOrders { get; set; }
    public int ActiveOutlets { get; set; }
    public int ActiveTables { get; set; }
    public int RunningTables { get; set; }
    public decimal Taxes { get; set; }
    public decimal Discounts { get; set; }
    /// <summary>
    /// Starts as an empty list, so a dashboard with no trend data holds an empty collection rather
    /// than null.
    /// </summary>
    public List<OwnerDashboardTrendDto> Trends { get; set; } = new();
}

public class OwnerDashboardTrendDto
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Each point keeps a display Label apart from its Date; nothing here derives AverageBasket
    /// from Revenue and Bills.
    /// </summary>
    public string Label { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    public int Bills { get; set; }
    public decimal AverageBasket { get; set; }
}
