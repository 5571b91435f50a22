// Stands in for the POS API (the real server is not in this project): shifts and operating expenses. An open shift's
// figures come from the invoices that joined it (net sales, payments by method, credit due); its expected cash is the
// opening cash plus the cash paid on its bills less cash refunds. Closing freezes the figures with the counted cash.
// The owner (a role holding "*") may close another user's shift when the outlet allows it.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public partial class PosStore
{
    private ShiftSummaryDto ShiftOf(StoreUser user, int id)
        => Shifts.FirstOrDefault(s => s.Id == id && OutletIdsOf(user).Contains(s.OutletId)) ?? throw new ApiProblemException($"Shift {id} was not found.", 404, "Not found");

    private void ShiftFigures(ShiftSummaryDto shift)
    {
        var invoices = Invoices.Where(r => r.ShiftId == shift.Id).Select(r => r.Invoice).ToList();
        var sales = invoices.Where(i => !i.IsSalesReturn).ToList();
        decimal Paid(PaymentMethod method) => sales.SelectMany(i => i.Payments).Where(p => p.Method == method).Sum(p => p.Amount);
        shift.InvoiceCount = sales.Count;
        shift.TotalSales = invoices.Sum(i => i.IsSalesReturn ? -i.GrandTotal : i.GrandTotal);
        shift.CashSales = Paid(PaymentMethod.Cash);
        shift.CardSales = Paid(PaymentMethod.Card);
        shift.UpiSales = Paid(PaymentMethod.Upi);
        shift.CreditSales = sales.Sum(i => i.BalanceDue);
        shift.ExpectedCash = shift.OpeningCash + shift.CashSales - invoices.Where(i => i.IsSalesReturn && i.RefundMethod == PaymentMethod.Cash).Sum(i => i.RefundAmount);
    }

    private ShiftSummaryDto ShiftView(StoreUser user, ShiftSummaryDto shift)
    {
        var outlet = Outlets.First(o => o.Id == shift.OutletId);
        var now = DateTime.UtcNow;
        if (shift.Status == "Open") ShiftFigures(shift);
        shift.OpenParkedBills = ParkedBills.Count(b => b.OutletId == outlet.Id && b.Status == "Open" && !b.IsExpired);
        shift.HasShiftOpenedToday = Shifts.Any(s => s.OutletId == outlet.Id && s.OpenedAt >= now.Date);
        shift.ShiftWindowLabel = outlet.ShiftStartTime.Length > 0 && outlet.ShiftEndTime.Length > 0 ? $"{outlet.ShiftStartTime} - {outlet.ShiftEndTime}" : "Any time";
        shift.IsOwnedByCurrentUser = shift.Id is not null && shift.OpenedByUserId == user.Id;
        shift.ManagerOverrideAllowed = outlet.AllowManagerCloseOtherUsersShift;
        shift.CanCloseCurrentUser = shift.HasOpenShift && (shift.IsOwnedByCurrentUser || (HasAll(user) && outlet.AllowManagerCloseOtherUsersShift));
        shift.CanOpenCurrentUser = !Shifts.Any(s => s.OutletId == outlet.Id && s.Status == "Open");
        shift.IsStaleOpenShift = shift.HasOpenShift && shift.OpenedAt < now.Date;
        shift.IsCloseOverdue = shift.IsStaleOpenShift && !outlet.AllowOvernightShift;
        (shift.ShiftReminderTitle, shift.ShiftReminderMessage) = shift.IsCloseOverdue
            ? ("Shift close overdue", $"{shift.ShiftNumber} has been open since {shift.OpenedAt:dd MMM HH:mm}; count the cash and close it.")
            : shift.Id is null ? ("No shift open", $"Open a shift at {outlet.Name} before billing.") : (string.Empty, string.Empty);
        return shift;
    }

    public ShiftSummaryDto CurrentShift(StoreUser user, int outletId)
    {
        var outlet = Outlet(user, outletId);
        var shift = Shifts.FirstOrDefault(s => s.OutletId == outlet.Id && s.Status == "Open")
                    ?? new ShiftSummaryDto
                    {
                        OutletId = outlet.Id, OutletName = outlet.Name,
                        SuggestedOpeningCash = outlet.DefaultCashFloat > 0 ? outlet.DefaultCashFloat : Shifts.Where(s => s.OutletId == outlet.Id).MaxBy(s => s.Id)?.CountedCash ?? 0
                    };
        return ShiftView(user, shift);
    }

    public List<ShiftSummaryDto> ShiftHistory(StoreUser user, int outletId, int take)
    {
        var outlet = Outlet(user, outletId);
        return Shifts.Where(s => s.OutletId == outlet.Id).OrderByDescending(s => s.Id).Take(take > 0 ? take : 50).Select(s => ShiftView(user, s)).ToList();
    }

    public ShiftSummaryDto Shift(StoreUser user, int id) => ShiftView(user, ShiftOf(user, id));

    public ShiftSummaryDto OpenShift(StoreUser user, OpenShiftDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        if (request.OpeningCash < 0) throw new ApiProblemException("Opening cash cannot be negative.");
        if (Shifts.FirstOrDefault(s => s.OutletId == outlet.Id && s.Status == "Open") is { } open)
        {
            throw new ApiProblemException($"{open.ShiftNumber} is already open at {outlet.Name}; close it first.");
        }

        var staff = request.OpenForStaffUserId is > 0 ? StaffUser(user, request.OpenForStaffUserId.Value) : user;
        var id = NextId<ShiftSummaryDto>();
        var now = DateTime.UtcNow;
        var shift = new ShiftSummaryDto
        {
            Id = id, OutletId = outlet.Id, OutletName = outlet.Name, OpenedByUserId = staff.Id, OpenedByStaffUserId = staff.StaffUserId, OpenedByName = staff.DisplayName,
            ShiftNumber = $"SH-{now:yyyyMMdd}-{id:D4}", OpenedAt = now, OpeningCash = request.OpeningCash, SuggestedOpeningCash = request.OpeningCash,
            Notes = request.Notes.Trim(), Status = "Open"
        };
        Shifts.Add(shift);
        return ShiftView(user, shift);
    }

    public ShiftSummaryDto CloseShift(StoreUser user, CloseShiftDto request)
    {
        var shift = ShiftView(user, ShiftOf(user, request.ShiftId));
        if (shift.Status != "Open") throw new ApiProblemException($"{shift.ShiftNumber} is already closed.");
        if (request.CountedCash < 0) throw new ApiProblemException("Counted cash cannot be negative.");
        if (!shift.CanCloseCurrentUser) throw new ApiProblemException($"{shift.ShiftNumber} was opened by {shift.OpenedByName}; only they or the owner can close it.", 403, "Forbidden");
        shift.CountedCash = request.CountedCash;
        shift.CashVariance = request.CountedCash - shift.ExpectedCash;
        shift.ClosedAt = DateTime.UtcNow;
        shift.ClosedByUserId = user.Id;
        shift.ClosedByStaffUserId = user.StaffUserId;
        shift.ClosedByName = user.DisplayName;
        shift.Notes = string.Join(" ", new[] { shift.Notes, request.Notes.Trim() }.Where(n => n.Length > 0));
        shift.Status = "Closed";
        shift.ReconciliationLines = new[] { (PaymentMethod.Cash, shift.ExpectedCash), (PaymentMethod.Card, shift.CardSales), (PaymentMethod.Upi, shift.UpiSales), (PaymentMethod.Credit, shift.CreditSales) }
            .Select((mode, index) =>
            {
                var entered = request.ReconciliationLines.FirstOrDefault(l => l.PaymentMode.Equals(mode.Item1.ToString(), StringComparison.OrdinalIgnoreCase));
                var manual = mode.Item1 == PaymentMethod.Cash ? request.CountedCash : entered?.ManualAmount ?? mode.Item2;
                return new ShiftReconciliationLineDto
                {
                    PaymentMode = mode.Item1.ToString(), PaymentLabel = mode.Item1 == PaymentMethod.Upi ? "UPI" : mode.Item1.ToString(), SystemAmount = mode.Item2,
                    ManualAmount = manual, Difference = manual - mode.Item2, Note = entered?.Note.Trim() ?? string.Empty, DisplayOrder = index + 1
                };
            }).ToList();
        return ShiftView(user, shift);
    }

    public static List<T> ExpenseCategories<T>(IEnumerable<OperatingExpenseDto> expenses) where T : OperatingExpenseCategorySummaryDto, new()
        => expenses.GroupBy(e => e.Category).Select(g => new T
        {
            Category = g.Key, Amount = g.Sum(e => e.Amount), TaxAmount = g.Sum(e => e.TaxAmount), TotalAmount = g.Sum(e => e.TotalAmount), Count = g.Count()
        }).OrderByDescending(e => e.TotalAmount).ToList();

    public OperatingExpenseListResultDto ExpensesOf(StoreUser user, string? category, string? search, int take, int pageNumber, int pageSize, int? outletId, DateTime? from, DateTime? to)
    {
        var outletIds = OutletIdsOf(user);
        var expenses = OperatingExpenses
            .Where(e => outletIds.Contains(e.OutletId) && (outletId is not > 0 || e.OutletId == outletId)
                        && (string.IsNullOrWhiteSpace(category) || e.Category.Equals(category.Trim(), StringComparison.OrdinalIgnoreCase))
                        && (string.IsNullOrWhiteSpace(search) || e.Description.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase) || e.Category.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
                        && (from is null || e.ExpenseDate >= from) && (to is null || e.ExpenseDate <= to))
            .OrderByDescending(e => e.ExpenseDate).ThenByDescending(e => e.Id)
            .Take(take > 0 ? take : int.MaxValue).ToList();
        var size = pageSize > 0 ? pageSize : Math.Max(1, expenses.Count);
        return new OperatingExpenseListResultDto
        {
            Items = expenses.Skip((Math.Max(1, pageNumber) - 1) * size).Take(size).ToList(), TotalCount = expenses.Count,
            Summary = new OperatingExpenseSummaryDto
            {
                Amount = expenses.Sum(e => e.Amount), TaxAmount = expenses.Sum(e => e.TaxAmount), TotalAmount = expenses.Sum(e => e.TotalAmount), Count = expenses.Count,
                Categories = ExpenseCategories<OperatingExpenseCategorySummaryDto>(expenses)
            }
        };
    }

    private OperatingExpenseDto ExpenseOf(StoreUser user, int id)
        => OperatingExpenses.FirstOrDefault(e => e.Id == id && OutletIdsOf(user).Contains(e.OutletId)) ?? throw new ApiProblemException($"Expense {id} was not found.", 404, "Not found");

    public OperatingExpenseDto SaveExpense(StoreUser user, OperatingExpenseUpsertDto request)
    {
        var outlet = Outlet(user, request.OutletId);
        if (request.Category.Trim().Length == 0) throw new ApiProblemException("Choose the expense category.");
        if (request.Amount <= 0 || request.TaxAmount < 0) throw new ApiProblemException("The amount must be above zero and the tax zero or more.");
        var expense = request.Id > 0 ? ExpenseOf(user, request.Id) : new OperatingExpenseDto { Id = NextId<OperatingExpenseDto>() };
        expense.OutletId = outlet.Id;
        expense.OutletName = outlet.Name;
        expense.ExpenseDate = request.ExpenseDate == default ? DateTime.UtcNow : request.ExpenseDate;
        expense.Category = request.Category.Trim();
        expense.Description = request.Description.Trim();
        expense.Amount = request.Amount;
        expense.TaxAmount = request.TaxAmount;
        expense.TotalAmount = request.Amount + request.TaxAmount;
        if (request.Id == 0) OperatingExpenses.Add(expense);
        return expense;
    }

    public void DeleteExpense(StoreUser user, int id) => OperatingExpenses.Remove(ExpenseOf(user, id));
}
