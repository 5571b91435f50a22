/*
 * Plain data holders for a bill preview: a header with outlet, customer, service mode, token,
 * payment and money totals, plus a list of line items that each carry quantity, price, tax, note
 * and source. Nothing here computes anything, so the totals and counts are stored as given and are
 * not derived from Items. Unset fields show placeholders such as "Walk-in Customer" and "Pending".
 */
namespace POS.Shared.Models;

public sealed class CurrentBillPreviewModel
{
    public string BrandName { get; set; } = "ZippiBill";
    public string OutletName { get; set; } = string.Empty;
    public string CustomerName { get; set; } = "Walk-in Customer";
    public string ServiceMode { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = "Pending";
    public string CounterName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public int LineCount { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal AmountPaid { get; set; }
    public decimal BalanceDue { get; set; }
    public bool GstEnabled { get; set; }
    /// <summary>
    /// Captured in local time when the object is constructed, not when it is displayed, unless a
    /// caller overwrites it.
    /// </summary>
    public DateTime PreviewedAt { get; set; } = DateTime.Now;
    /// <summary>
    /// Starts as an empty list, so callers can add lines without a null check.
    /// </summary>
    public List<CurrentBillPreviewItemModel> Items { get; set; } = new();
}

public sealed class CurrentBillPreviewItemModel
{
    public string Name { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
    public string Note { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
}
