namespace POS.Shared.Dtos;

public class MenuAssignmentsDto
{
    public List<MenuCategoryAssignmentDto> Categories { get; set; } = new();
    public List<MenuProductAssignmentDto> Products { get; set; } = new();
}
