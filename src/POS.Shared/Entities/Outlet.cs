/*
 * Outlet entity with only an integer Id and a Name.
 */
namespace POS.Shared.Entities;

public class Outlet
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
