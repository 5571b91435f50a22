/*
 * Defines GST tax rules, each with a GST type, GST and cess percentages, and default and active
 * flags. The read model adds a product count and the last update time; the upsert model holds only
 * the editable fields. New rules default to CGST + SGST, active and not default.
 */
namespace POS.Shared.Dtos;

public class TaxRuleDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string GstType { get; set; } = "CGST + SGST";
    public decimal GstPercent { get; set; }
    public decimal CessPercent { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
    public int ProductCount { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class TaxRuleUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string GstType { get; set; } = "CGST + SGST";
    public decimal GstPercent { get; set; }
    public decimal CessPercent { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}
