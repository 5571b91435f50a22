// Stands in for the POS API (the real server is not in this project): permissions, roles, staff users and approvals.
// A staff user signs in with their phone number (or email) and a PIN: the last four digits of that phone number.
// An action is approved by an active staff user of the outlet whose role the action's approval rule names (the outlet's
// own rule before the workspace-wide one); with no rule, by a role holding "*". Approval by PIN or by a one-time code
// (six digits, valid ten minutes, answered in the request so the approver's screen can show it) is logged either way.
using System.Security.Cryptography;
using POS.Shared.Dtos;

namespace PosApi;

public sealed class ApprovalOtpRecord
{
    public ApprovalOtpRequestDto Request { get; set; } = new();
    public ApprovalOtpCreateDto Create { get; set; } = new();
    public int OutletId { get; set; }
    public DateTime ExpiresAt { get; set; }
    public bool Used { get; set; }
}

public partial class PosStore
{
    private static readonly string[] KnownPermissions =
    [
        "*", "pos.open", "masters.manage", "masters.products.manage", "reports.view", "reports.sales.view", "reports.inventory.view",
        "reports.tax.view", "gst.reports.view", "gst.reports.export", "gst.reconcile", "gst.purchase.view", "finance.shift.history.view"
    ];

    public List<ApprovalAuditLogDto> ApprovalAudit { get; } = [];
    public List<ApprovalOtpRecord> ApprovalOtps { get; } = [];

    private bool HasAll(StoreUser user) => RoleOf(user)?.PermissionCodes.Contains("*") == true;

    public List<PermissionDto> Permissions(StoreUser user)
        => KnownPermissions.Concat(Roles.Where(r => Sees(user, r.ClientTenantId)).SelectMany(r => r.PermissionCodes)).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(code => new PermissionDto { Code = code, Name = code == "*" ? "Everything" : ActionName(code) }).ToList();

    private static RoleDto RoleView(StoreRole role)
        => new() { Id = role.Id, Code = role.Code, Name = role.Name, PermissionCodes = role.PermissionCodes.ToList(), IsActive = role.IsActive };

    public List<RoleDto> RolesOf(StoreUser user) => Roles.Where(r => r.ClientTenantId == TenantOf(user)).OrderBy(r => r.Name).Select(RoleView).ToList();

    public RoleDto SaveRole(StoreUser user, RoleUpsertDto request)
    {
        var code = request.Code.Trim().ToUpperInvariant();
        if (code.Length == 0 || request.Name.Trim().Length == 0) throw new ApiProblemException("Role code and name are required.");
        var tenantId = TenantOf(user);
        var role = request.Id > 0
            ? Roles.FirstOrDefault(r => r.Id == request.Id && r.ClientTenantId == tenantId) ?? throw new ApiProblemException($"Role {request.Id} was not found.", 404, "Not found")
            : new StoreRole { Id = NextId<StoreRole>(), ClientTenantId = tenantId };
        if (Roles.Any(r => r != role && r.ClientTenantId == tenantId && r.Code == code)) throw new ApiProblemException($"Role code {code} is already in use.");
        foreach (var member in Users.Where(u => request.Id > 0 && u.ClientTenantId == tenantId && u.RoleCode == role.Code)) member.RoleCode = code;
        role.Code = code;
        role.Name = request.Name.Trim();
        role.PermissionCodes = request.PermissionCodes.Select(p => p.Trim()).Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        role.IsActive = request.IsActive;
        if (request.Id == 0) Roles.Add(role);
        return RoleView(role);
    }

    private StaffUserDto StaffView(StoreUser staff)
        => new()
        {
            Id = staff.StaffUserId!.Value, FullName = staff.DisplayName, RoleName = RoleOf(staff)?.Name ?? staff.RoleCode, PhoneNumber = staff.PhoneNumber,
            Email = staff.Email, IsActive = staff.IsActive, OutletIds = staff.OutletIds.ToList()
        };

    private StoreUser StaffUser(StoreUser user, int staffUserId)
        => Users.FirstOrDefault(u => u.StaffUserId == staffUserId && u.ClientTenantId == TenantOf(user))
           ?? throw new ApiProblemException($"Staff user {staffUserId} was not found.", 404, "Not found");

    public List<StaffUserDto> StaffUsersOf(StoreUser user)
        => Users.Where(u => u.StaffUserId is not null && u.ClientTenantId == TenantOf(user)).OrderBy(u => u.DisplayName).Select(StaffView).ToList();

    public StaffUserDto SaveStaffUser(StoreUser user, StaffUserUpsertDto request)
    {
        var phone = request.PhoneNumber.Trim();
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        if (request.FullName.Trim().Length == 0) throw new ApiProblemException("Staff name is required.");
        if (digits.Length < 4) throw new ApiProblemException("Enter the staff member's phone number: its last four digits are their PIN.");
        var tenantId = TenantOf(user);
        var role = Roles.FirstOrDefault(r => r.Id == request.RoleId && r.ClientTenantId == tenantId) ?? throw new ApiProblemException($"Role {request.RoleId} was not found.");
        var outletIds = request.OutletIds.Distinct().Select(id => Outlet(user, id).Id).ToList();
        var staff = request.Id > 0 ? StaffUser(user, request.Id) : new StoreUser { Id = NextId<StoreUser>(), StaffUserId = NextId<StaffUserDto>(), ClientTenantId = tenantId };
        if (Users.Any(u => u != staff && (u.UserName.Equals(phone, StringComparison.OrdinalIgnoreCase) || u.PhoneNumber == phone)))
        {
            throw new ApiProblemException($"Phone number {phone} already belongs to another user.");
        }

        staff.UserName = phone;
        staff.DisplayName = request.FullName.Trim();
        staff.PhoneNumber = phone;
        staff.Email = request.Email.Trim();
        staff.Pin = staff.Password = digits[^4..];
        staff.RoleCode = role.Code;
        staff.OutletIds = outletIds;
        staff.IsActive = request.IsActive;
        if (request.Id == 0) Users.Add(staff);
        return StaffView(staff);
    }

    public void DeleteStaffUser(StoreUser user, int id)
    {
        var staff = StaffUser(user, id);
        if (staff == user) throw new ApiProblemException("You cannot delete your own account.");
        Users.Remove(staff);
    }

    private ApprovalRuleDto? RuleFor(StoreUser user, int outletId, string actionCode)
        => Scoped(ApprovalRules, user).Where(r => r.IsActive && r.ActionCode.Equals(actionCode.Trim(), StringComparison.OrdinalIgnoreCase) && (r.OutletId is null || r.OutletId == outletId))
            .OrderByDescending(r => r.OutletId.HasValue).FirstOrDefault();

    private List<StoreUser> Approvers(StoreUser user, OutletDto outlet, string actionCode)
    {
        if (actionCode.Trim().Length == 0) throw new ApiProblemException("Choose the action that needs approval.");
        var rule = RuleFor(user, outlet.Id, actionCode);
        return Users.Where(u => u.IsActive && u.ClientTenantId == outlet.ClientTenantId && (u.OutletIds.Count == 0 || u.OutletIds.Contains(outlet.Id))
                                && (rule is null ? HasAll(u) : u.RoleCode.Equals(rule.ApproverRoleCode, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    private ApprovalValidationResultDto LogApproval(OutletDto outlet, string actionCode, string approvedBy, string billToken, string tableCode, string reason, string refusal)
    {
        ApprovalAudit.Add(Own(new ApprovalAuditLogDto
        {
            Id = NextId<ApprovalAuditLogDto>(), OutletId = outlet.Id, OutletName = outlet.Name, ActionCode = actionCode.Trim().ToUpperInvariant(),
            ActionName = ActionName(actionCode), IsApproved = approvedBy.Length > 0, ApprovedByName = approvedBy, BillToken = billToken.Trim(),
            TableCode = tableCode.Trim(), Reason = reason.Trim(), CreatedAt = DateTime.UtcNow
        }, outlet.ClientTenantId));
        return new ApprovalValidationResultDto
        {
            IsApproved = approvedBy.Length > 0, ApprovedByName = approvedBy, Message = approvedBy.Length > 0 ? $"{ActionName(actionCode)} approved by {approvedBy}." : refusal
        };
    }

    public ApprovalValidationResultDto ValidateApproval(StoreUser user, ApprovalValidationRequestDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        var pin = request.Pin.Trim();
        var approver = Approvers(user, outlet, request.ActionCode).FirstOrDefault(u => pin.Length > 0 && u.Pin == pin);
        return LogApproval(outlet, request.ActionCode, approver?.DisplayName ?? string.Empty, request.BillToken, request.TableCode, request.Reason,
            "The PIN does not belong to a staff member who may approve this.");
    }

    public ApprovalOtpRequestDto CreateApprovalOtp(StoreUser user, ApprovalOtpCreateDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        var approvers = Approvers(user, outlet, request.ActionCode);
        if (approvers.Count == 0) throw new ApiProblemException($"No active staff member at {outlet.Name} may approve {ActionName(request.ActionCode)}.");
        var otp = new ApprovalOtpRequestDto
        {
            RequestId = Guid.NewGuid(), Amount = request.Amount, CustomerName = request.CustomerName.Trim(),
            ApproverRoleName = RuleFor(user, outlet.Id, request.ActionCode)?.ApproverRoleName ?? RoleOf(approvers[0])?.Name ?? approvers[0].RoleCode,
            RecipientSummary = string.Join(", ", approvers.Select(a => a.PhoneNumber.Length >= 4 ? $"{a.DisplayName} (••••{a.PhoneNumber[^4..]})" : a.DisplayName)),
            OtpCode = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6")
        };
        ApprovalOtps.Add(new ApprovalOtpRecord { Request = otp, Create = request, OutletId = outlet.Id, ExpiresAt = DateTime.UtcNow.AddMinutes(10) });
        return otp;
    }

    public List<ApprovalOtpRequestDto> PendingApprovalOtps(StoreUser user)
    {
        var outletIds = OutletIdsOf(user);
        return ApprovalOtps.Where(o => !o.Used && o.ExpiresAt > DateTime.UtcNow && outletIds.Contains(o.OutletId)
                                       && (HasAll(user) || Approvers(user, Outlets.First(x => x.Id == o.OutletId), o.Create.ActionCode).Contains(user)))
            .Select(o => o.Request).ToList();
    }

    public ApprovalValidationResultDto ValidateApprovalOtp(StoreUser user, ApprovalOtpValidateDto request)
    {
        var record = ApprovalOtps.FirstOrDefault(o => o.Request.RequestId == request.RequestId && OutletIdsOf(user).Contains(o.OutletId))
                     ?? throw new ApiProblemException("The approval request was not found.", 404, "Not found");
        var refusal = record.Used ? "This approval code has already been used."
            : record.ExpiresAt <= DateTime.UtcNow ? "This approval code has expired; request a new one."
            : record.Request.OtpCode != request.OtpCode.Trim() ? "The approval code is not correct."
            : request.ActionCode.Trim().Length > 0 && !request.ActionCode.Trim().Equals(record.Create.ActionCode.Trim(), StringComparison.OrdinalIgnoreCase) ? "This approval code is for another action."
            : null;
        record.Used |= refusal is null;
        return LogApproval(Outlets.First(o => o.Id == record.OutletId), record.Create.ActionCode, refusal is null ? $"{record.Request.ApproverRoleName} (OTP)" : string.Empty,
            request.BillToken.Length > 0 ? request.BillToken : record.Create.BillToken, request.TableCode.Length > 0 ? request.TableCode : record.Create.TableCode,
            request.Reason.Length > 0 ? request.Reason : record.Create.Reason, refusal ?? string.Empty);
    }

    public List<ApprovalAuditLogDto> ApprovalAuditOf(StoreUser user, int take, int? outletId, string? actionCode, bool? isApproved, DateTime? from, DateTime? to)
    {
        var outletIds = OutletIdsOf(user);
        return ApprovalAudit.Where(a => outletIds.Contains(a.OutletId) && (outletId is not > 0 || a.OutletId == outletId)
                                        && (string.IsNullOrWhiteSpace(actionCode) || a.ActionCode.Equals(actionCode.Trim(), StringComparison.OrdinalIgnoreCase))
                                        && (isApproved is null || a.IsApproved == isApproved)
                                        && (from is null || a.CreatedAt >= from.Value.ToUniversalTime()) && (to is null || a.CreatedAt <= to.Value.ToUniversalTime()))
            .OrderByDescending(a => a.Id).Take(take > 0 ? take : 100).ToList();
    }
}
