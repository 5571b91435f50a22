// Stands in for the POS API (the real server is not in this project): the sales report and the profit-and-loss report,
// computed from the stored invoices, shifts and operating expenses of the period and outlet.
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public partial class PosStore
{
    private static (DateTime From, DateTime To) ReportRange(string? period, DateTime? fromDate, DateTime? toDate)
    {
        var today = DateTime.UtcNow.Date;
        var month = today.AddDays(1 - today.Day);
        return period?.Trim().ToLowerInvariant() switch
        {
            "month" => (month, month.AddMonths(1)),
            "quarter" => (month.AddMonths(-((today.Month - 1) % 3)), month.AddMonths(3 - (today.Month - 1) % 3)),
            "year" => (month.AddMonths(1 - today.Month), month.AddMonths(13 - today.Month)),
            "custom" => ((fromDate ?? today).Date, (toDate ?? fromDate ?? today).Date.AddDays(1)),
            _ => (today, today.AddDays(1))
        };
    }

    private (List<InvoiceRecord> Invoices, List<OperatingExpenseDto> Expenses, DateTime From, DateTime To) ReportData(StoreUser user, string? period, DateTime? fromDate, DateTime? toDate, int? outletId)
    {
        var (from, to) = ReportRange(period, fromDate, toDate);
        var outletIds = OutletsOf(user).Select(o => o.Id).Where(id => outletId is not > 0 || id == outletId).ToHashSet();
        return (InvoicesOf(user).Where(r => r.Invoice.OutletId is { } id && outletIds.Contains(id) && r.Invoice.InvoiceDate >= from && r.Invoice.InvoiceDate < to).ToList(),
            OperatingExpenses.Where(e => outletIds.Contains(e.OutletId) && e.ExpenseDate >= from && e.ExpenseDate < to).ToList(),
            from, to);
    }

    private static decimal Net(SoldLine line, InvoiceRecord record)
        => Math.Round(line.Item.LineTotal - (record.Invoice.SubTotal == 0 ? 0 : record.Invoice.Discount * line.Item.LineTotal / record.Invoice.SubTotal), 2);

    private static decimal Percent(decimal part, decimal whole) => whole == 0 ? 0 : Math.Round(part * 100 / whole, 2);

    public SalesReportDto SalesReport(StoreUser user, string? period, DateTime? fromDate, DateTime? toDate, int? outletId)
    {
        var (records, expenses, from, to) = ReportData(user, period, fromDate, toDate, outletId);
        var sales = records.Where(r => !r.Invoice.IsSalesReturn).ToList();
        var returns = records.Where(r => r.Invoice.IsSalesReturn).ToList();
        var grandTotal = sales.Sum(r => r.Invoice.GrandTotal);
        var couponDiscount = sales.Where(r => !string.IsNullOrWhiteSpace(r.Invoice.CouponCode)).Sum(r => r.Invoice.Discount);
        var expenseTotal = expenses.Sum(e => e.Amount);
        var netBeforeTax = sales.Sum(r => r.Invoice.GrandTotal - r.Invoice.Tax);
        var payments = sales.SelectMany(r => r.Invoice.Payments).ToList();
        return new SalesReportDto
        {
            FromDate = from, ToDate = to.AddDays(-1), Period = period ?? "Today", RangeLabel = $"{from:dd MMM yyyy} - {to.AddDays(-1):dd MMM yyyy}",
            Summary = new SalesReportSummaryDto
            {
                InvoiceCount = sales.Count, ReturnCount = returns.Count,
                QuantitySold = sales.Sum(r => r.Invoice.ItemCount), QuantityReturned = returns.Sum(r => r.Invoice.ItemCount),
                GrossSales = sales.SelectMany(r => r.Lines).Sum(l => l.Item.Quantity * l.UnitPrice),
                LineDiscount = sales.SelectMany(r => r.Lines).Sum(l => l.Discount),
                BillDiscount = sales.Sum(r => r.Invoice.Discount), CouponDiscount = couponDiscount,
                ManualDiscount = sales.Sum(r => r.Invoice.Discount) - couponDiscount,
                NetSalesBeforeTax = netBeforeTax, Tax = sales.Sum(r => r.Invoice.Tax), GrandTotal = grandTotal,
                PaidAmount = sales.Sum(r => r.Invoice.PaidAmount), CreditDue = sales.Sum(r => r.Invoice.BalanceDue),
                ReturnAmount = returns.Sum(r => r.Invoice.GrandTotal), RefundedAmount = returns.Sum(r => r.Invoice.RefundAmount),
                AverageBill = sales.Count == 0 ? 0 : Math.Round(grandTotal / sales.Count, 2),
                OperatingExpenses = expenseTotal, OperatingExpenseTax = expenses.Sum(e => e.TaxAmount),
                NetSalesAfterOperatingExpenses = netBeforeTax - returns.Sum(r => r.Invoice.GrandTotal - r.Invoice.Tax) - expenseTotal
            },
            Payments = payments.GroupBy(p => p.Method).Select(g => new SalesPaymentBreakdownDto
            {
                Method = g.Key, MethodName = g.Key.ToString(), Transactions = g.Count(), Amount = g.Sum(p => p.Amount),
                Percentage = Percent(g.Sum(p => p.Amount), payments.Sum(p => p.Amount))
            }).OrderByDescending(p => p.Amount).ToList(),
            Taxes = sales.SelectMany(r => r.Lines.Select(l => (Record: r, Line: l))).GroupBy(x => (x.Line.Item.GstType, x.Line.Item.TaxRate)).Select(g => new SalesTaxBreakdownDto
            {
                GstType = g.Key.GstType, TaxRate = g.Key.TaxRate, LineCount = g.Count(), TaxAmount = g.Sum(x => x.Line.Item.TaxAmount),
                TaxableAmount = g.Sum(x => x.Line.Item.LineTotal)
            }).OrderBy(t => t.TaxRate).ToList(),
            TopItems = records.SelectMany(r => r.Lines.Select(l => (Record: r, Line: l))).GroupBy(x => (x.Line.ProductId, x.Line.ProductVariantId)).Select(g =>
            {
                var sold = g.Where(x => !x.Record.Invoice.IsSalesReturn).ToList();
                var returned = g.Where(x => x.Record.Invoice.IsSalesReturn).ToList();
                return new TopSellingItemDto
                {
                    ProductId = g.Key.ProductId, ProductVariantId = g.Key.ProductVariantId, ProductName = g.First().Line.ProductName,
                    VariantName = g.First().Line.VariantName, HsnCode = g.First().Line.Item.HsnCode,
                    SoldQuantity = sold.Sum(x => x.Line.Item.Quantity), ReturnedQuantity = returned.Sum(x => x.Line.Item.Quantity),
                    NetQuantity = sold.Sum(x => x.Line.Item.Quantity) - returned.Sum(x => x.Line.Item.Quantity),
                    GrossSales = sold.Sum(x => x.Line.Item.LineTotal), TaxAmount = sold.Sum(x => x.Line.Item.TaxAmount) - returned.Sum(x => x.Line.Item.TaxAmount),
                    NetSales = sold.Sum(x => Net(x.Line, x.Record)) - returned.Sum(x => Net(x.Line, x.Record))
                };
            }).OrderByDescending(t => t.NetSales).Take(10).ToList(),
            Coupons = sales.Where(r => !string.IsNullOrWhiteSpace(r.Invoice.CouponCode)).GroupBy(r => r.Invoice.CouponCode!.Trim().ToUpperInvariant()).Select(g => new SalesCouponBreakdownDto
            {
                Code = g.Key, Name = g.First().Invoice.CouponName ?? string.Empty, Redemptions = g.Count(),
                DiscountAmount = g.Sum(r => r.Invoice.Discount), SalesAfterDiscount = g.Sum(r => r.Invoice.GrandTotal)
            }).OrderByDescending(c => c.Redemptions).ToList(),
            DailyTrend = sales.GroupBy(r => r.Invoice.InvoiceDate.Date).OrderBy(g => g.Key).Select(g => new SalesDailyTrendDto
            {
                Date = g.Key, InvoiceCount = g.Count(), Discount = g.Sum(r => r.Invoice.Discount + r.Lines.Sum(l => l.Discount)),
                Tax = g.Sum(r => r.Invoice.Tax), GrandTotal = g.Sum(r => r.Invoice.GrandTotal)
            }).ToList(),
            DailyReconciliation = DailyReconciliation(records, expenses),
            EmployeeCommissions = records.GroupBy(r => (r.Invoice.AssignedStaffUserId, Name: r.Invoice.AssignedStaffName ?? r.Invoice.AssignedTo)).Select(g =>
            {
                var eligible = g.Where(r => !r.Invoice.IsSalesReturn).SelectMany(r => r.Lines.Where(l => l.CommissionPercent > 0).Select(l => (Line: l, Record: r))).ToList();
                var reversed = g.Where(r => r.Invoice.IsSalesReturn).SelectMany(r => r.Lines.Where(l => l.CommissionPercent > 0).Select(l => (Line: l, Record: r))).ToList();
                var gross = Math.Round(eligible.Sum(x => Net(x.Line, x.Record) * x.Line.CommissionPercent / 100), 2);
                var reversal = Math.Round(reversed.Sum(x => Net(x.Line, x.Record) * x.Line.CommissionPercent / 100), 2);
                return new EmployeeCommissionSummaryDto
                {
                    StaffUserId = g.Key.AssignedStaffUserId, EmployeeName = g.Key.Name, EmployeeRole = g.First().Invoice.AssignedRole,
                    InvoiceCount = g.Count(r => !r.Invoice.IsSalesReturn), UnitsSold = g.Where(r => !r.Invoice.IsSalesReturn).Sum(r => r.Invoice.ItemCount),
                    EligibleSales = eligible.Sum(x => Net(x.Line, x.Record)), GrossCommission = gross, ReturnReversal = reversal, NetCommission = gross - reversal
                };
            }).OrderByDescending(e => e.NetCommission).ThenBy(e => e.EmployeeName).ToList()
        };
    }

    private List<DailyOutletReconciliationDto> DailyReconciliation(List<InvoiceRecord> records, List<OperatingExpenseDto> expenses)
        => records.Select(r => (Date: r.Invoice.InvoiceDate.Date, OutletId: r.Invoice.OutletId!.Value))
            .Concat(expenses.Select(e => (Date: e.ExpenseDate.Date, e.OutletId)))
            .Distinct().OrderBy(k => k.Date).ThenBy(k => k.OutletId).Select(key =>
            {
                var day = records.Where(r => r.Invoice.InvoiceDate.Date == key.Date && r.Invoice.OutletId == key.OutletId).ToList();
                var sign = (InvoiceRecord r) => r.Invoice.IsSalesReturn ? -1 : 1;
                var netSales = day.Sum(r => sign(r) * (r.Invoice.GrandTotal - r.Invoice.Tax));
                var grossProfit = netSales - day.Sum(r => sign(r) * r.Lines.Sum(l => l.Item.Quantity * l.UnitCost));
                var dayExpenses = expenses.Where(e => e.ExpenseDate.Date == key.Date && e.OutletId == key.OutletId).Sum(e => e.Amount);
                var expectedCash = day.Where(r => !r.Invoice.IsSalesReturn).SelectMany(r => r.Invoice.Payments).Where(p => p.Method == PaymentMethod.Cash).Sum(p => p.Amount)
                                   - day.Where(r => r.Invoice.IsSalesReturn && r.Invoice.RefundMethod == PaymentMethod.Cash).Sum(r => r.Invoice.RefundAmount);
                var shifts = Shifts.Where(s => s.OutletId == key.OutletId && s.OpenedAt?.Date == key.Date).ToList();
                var closed = shifts.Where(s => s.Status == "Closed").ToList();
                var countedCash = closed.Sum(s => s.CountedCash - s.OpeningCash);
                var shiftSalesVariance = closed.Sum(s => s.TotalSales) - day.Where(r => r.ShiftId is not null && closed.Any(s => s.Id == r.ShiftId)).Sum(r => sign(r) * r.Invoice.GrandTotal);
                return new DailyOutletReconciliationDto
                {
                    BusinessDate = key.Date, OutletName = Outlets.FirstOrDefault(o => o.Id == key.OutletId)?.Name ?? string.Empty,
                    InvoiceCount = day.Count(r => !r.Invoice.IsSalesReturn), ReturnCount = day.Count(r => r.Invoice.IsSalesReturn),
                    NetSales = netSales, GrossProfit = grossProfit, OperatingExpenses = dayExpenses, NetProfit = grossProfit - dayExpenses,
                    ExpectedCash = expectedCash, CountedCash = countedCash, CashVariance = closed.Count == 0 ? 0 : countedCash - expectedCash,
                    ShiftSalesVariance = shiftSalesVariance,
                    ReconciliationStatus = shifts.Any(s => s.Status == "Open") ? "Shift open"
                        : closed.Count == 0 ? "Not reconciled"
                        : countedCash == expectedCash && shiftSalesVariance == 0 ? "Matched" : "Review variance"
                };
            }).ToList();

    public ProfitLossReportDto ProfitLossReport(StoreUser user, string? period, DateTime? fromDate, DateTime? toDate, int? outletId)
    {
        var (records, expenses, from, to) = ReportData(user, period, fromDate, toDate, outletId);
        var lines = records.SelectMany(r => r.Lines.Select(l => (Line: l, Record: r, Sign: r.Invoice.IsSalesReturn ? -1 : 1))).ToList();
        var sales = records.Where(r => !r.Invoice.IsSalesReturn).ToList();
        var returns = records.Where(r => r.Invoice.IsSalesReturn).ToList();
        var netRevenue = lines.Sum(x => x.Sign * Net(x.Line, x.Record));
        var cogs = lines.Sum(x => x.Sign * x.Line.Item.Quantity * x.Line.UnitCost);
        var expenseTotal = expenses.Sum(e => e.Amount);
        return new ProfitLossReportDto
        {
            FromDate = from, ToDate = to.AddDays(-1), Period = period ?? "Month", RangeLabel = $"{from:dd MMM yyyy} - {to.AddDays(-1):dd MMM yyyy}",
            Summary = new ProfitLossSummaryDto
            {
                GrossSales = sales.SelectMany(r => r.Lines).Sum(l => l.Item.Quantity * l.UnitPrice),
                SalesReturns = returns.Sum(r => r.Invoice.GrandTotal - r.Invoice.Tax),
                Discounts = sales.Sum(r => r.Invoice.Discount + r.Lines.Sum(l => l.Discount)),
                NetRevenue = netRevenue, TaxCollected = sales.Sum(r => r.Invoice.Tax) - returns.Sum(r => r.Invoice.Tax),
                CostOfGoodsSold = cogs, GrossProfit = netRevenue - cogs, GrossMarginPercent = Percent(netRevenue - cogs, netRevenue),
                OperatingExpenses = expenseTotal, OperatingExpenseTax = expenses.Sum(e => e.TaxAmount),
                NetProfit = netRevenue - cogs - expenseTotal, NetMarginPercent = Percent(netRevenue - cogs - expenseTotal, netRevenue),
                RefundedAmount = returns.Sum(r => r.Invoice.RefundAmount), InvoiceCount = sales.Count, ReturnCount = returns.Count
            },
            Lines = lines.GroupBy(x => (x.Line.ProductId, x.Line.ProductVariantId)).Select(g =>
            {
                var revenue = g.Sum(x => x.Sign * Net(x.Line, x.Record));
                var cost = g.Sum(x => x.Sign * x.Line.Item.Quantity * x.Line.UnitCost);
                return new ProfitLossLineDto
                {
                    ProductId = g.Key.ProductId, ProductVariantId = g.Key.ProductVariantId, ProductName = g.First().Line.ProductName,
                    VariantName = g.First().Line.VariantName, CategoryName = g.First().Line.CategoryName, Quantity = g.Sum(x => x.Sign * x.Line.Item.Quantity),
                    NetRevenue = revenue, CostOfGoodsSold = cost, GrossProfit = revenue - cost, MarginPercent = Percent(revenue - cost, revenue)
                };
            }).OrderByDescending(l => l.GrossProfit).ToList(),
            Categories = lines.GroupBy(x => x.Line.CategoryName).Select(g =>
            {
                var revenue = g.Sum(x => x.Sign * Net(x.Line, x.Record));
                var cost = g.Sum(x => x.Sign * x.Line.Item.Quantity * x.Line.UnitCost);
                return new ProfitLossCategoryDto { CategoryName = g.Key, NetRevenue = revenue, CostOfGoodsSold = cost, GrossProfit = revenue - cost, MarginPercent = Percent(revenue - cost, revenue) };
            }).OrderByDescending(c => c.GrossProfit).ToList(),
            OperatingExpenses = ExpenseCategories<ProfitLossExpenseCategoryDto>(expenses)
        };
    }
}
