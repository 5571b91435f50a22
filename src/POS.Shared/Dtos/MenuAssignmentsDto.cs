/*
 * Lists a menu's categories and products, each with an IsAssigned flag, and sends back the chosen
 * category and product ids for a menu so they can be saved.
 */
namespace POS.Shared.Dtos;

public class MenuAssignmentsDto
{
    public List<MenuCategoryAssignmentDto> Categories { get; set; } = new();
    public List<MenuProductAssignmentDto> Products { get; set; } = new();
}

public class MenuCategoryAssignmentDto
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public bool IsAssigned { get; set; }
}

public class MenuProductAssignmentDto
{
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public bool IsAssigned { get; set; }
}

/// <summary>
/// Carries only the ids of the selected items, unlike the read side, which lists entries with a
/// flag.
/// </summary>
public class MenuAssignmentUpsertDto
{
    public int MenuId { get; set; }
    public List<int> CategoryIds { get; set; } = new();
    public List<int> ProductIds { get; set; } = new();
}
