/*
 * Shapes for a table's digital menu. The menu lists an outlet's categories and products for a
 * table code, an order request sends items for that table, and the result returns the order id,
 * token, status and message.
 */
namespace POS.Shared.Dtos;

public class DigitalMenuDto
{
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public List<CategoryDto> Categories { get; set; } = new();
    public List<ProductDto> Products { get; set; } = new();
}

public class DigitalMenuOrderRequestDto
{
    public string TableCode { get; set; } = string.Empty;
    public List<UpsertTableOrderItemDto> Items { get; set; } = new();
}

public class DigitalMenuOrderResultDto
{
    public int OrderId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
