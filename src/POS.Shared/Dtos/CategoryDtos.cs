/*
 * Category read and upsert shapes. Categories nest through ParentCategoryId, and the read shape
 * also carries the parent's name, which ProductEditDialog shows as "Parent > Child".
 */
namespace POS.Shared.Dtos;

public class CategoryDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int? OutletId { get; set; }
    public int? ParentCategoryId { get; set; }
    public string? ParentCategoryName { get; set; }
    public bool IsActive { get; set; } = true;
}

public class CategoryUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int? OutletId { get; set; }
    public int? ParentCategoryId { get; set; }
    public bool IsActive { get; set; } = true;
}
