/*
 * Customer read and upsert shapes. The read shape adds purchase figures (invoice count, loyalty
 * points, total spend, last purchase), and the upsert shape leaves them out.
 */
namespace POS.Shared.Dtos;

public class CustomerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Phone and email are nullable here, while the upsert shape uses empty strings.
    /// </summary>
    public string? PhoneNumber { get; set; }
    public string? Email { get; set; }
    public string Address { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    public bool IsActive { get; set; } = true;
    public int InvoiceCount { get; set; }
    public int LoyaltyPoints { get; set; }
    public decimal TotalSpend { get; set; }
    public DateTime? LastPurchaseAt { get; set; }
}

public class CustomerUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty string rather than null, so code copying from CustomerDto must turn a
    /// null phone or email into empty.
    /// </summary>
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    public bool IsActive { get; set; } = true;
}
