/*
 * One traced stock unit or batch for a product and optional variant, with serial or batch number,
 * expiry, quantity, status and the tracking mode in use.
 */
namespace POS.Shared.Dtos;

public class RetailTraceItemDto
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string TrackingMode { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string BatchNumber { get; set; } = string.Empty;
    public DateTime? ExpiryDate { get; set; }
    public int Quantity { get; set; }
    public string Status { get; set; } = string.Empty;
}
