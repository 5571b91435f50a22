/*
 * Transfer shapes for approval rules and their audit log. The rule shapes bind an action code to
 * an approver role, an audit entry records whether an action was approved, by whom and for which
 * bill or table, and a filter narrows queries on that log.
 */
namespace POS.Shared.Dtos;

public class ApprovalRuleDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string ActionCode { get; set; } = string.Empty;
    public string ActionName { get; set; } = string.Empty;
    public string ApproverRoleCode { get; set; } = string.Empty;
    public string ApproverRoleName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

public class ApprovalRuleUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string ActionCode { get; set; } = string.Empty;
    /// <summary>
    /// Only codes are sent on save; ActionName and ApproverRoleName exist only on the read shape.
    /// </summary>
    public string ApproverRoleCode { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

public class ApprovalAuditLogDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string ActionCode { get; set; } = string.Empty;
    public string ActionName { get; set; } = string.Empty;
    public bool IsApproved { get; set; }
    public string ApprovedByName { get; set; } = string.Empty;
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class ApprovalAuditFilterDto
{
    /// <summary>
    /// Defaults to 100 entries when the caller leaves it unset. All the other filters are nullable,
    /// so unset ones stay null.
    /// </summary>
    public int Take { get; set; } = 100;
    public int? OutletId { get; set; }
    public string? ActionCode { get; set; }
    public bool? IsApproved { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}
