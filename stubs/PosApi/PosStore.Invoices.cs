// Stands in for the POS API (the real server is not in this project): invoices — numbering from the outlet's series,
// totals, payments, stock moves for tracked products, sales returns and payment collection. Shifts and operating
// expenses are kept here because invoices join the outlet's open shift and the reports read both.
// Tax: when the bill sends a Tax figure, prices are tax-exclusive and that figure is added; when it sends none,
// prices include tax and each line's tax is taken out of its total at the product's rate, the line totals and subtotal
// kept net of it (the taxable value the GST report reads).
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

public sealed record SoldLine(int ProductId, int? ProductVariantId, string ProductName, string? VariantName, string CategoryName, decimal UnitPrice,
    decimal Discount, decimal UnitCost, decimal CommissionPercent, InvoiceItemDto Item);

public sealed class InvoiceRecord
{
    public InvoiceDetailDto Invoice { get; set; } = new();
    public int? CustomerId { get; set; }
    public int? ShiftId { get; set; }
    public List<SoldLine> Lines { get; set; } = [];
}

public partial class PosStore
{
    public List<InvoiceRecord> Invoices { get; } = [];
    public List<ShiftSummaryDto> Shifts { get; } = [];
    public List<OperatingExpenseDto> OperatingExpenses { get; } = [];

    private IEnumerable<InvoiceRecord> InvoicesOf(StoreUser user)
    {
        var outletIds = OutletsOf(user).Select(o => o.Id).ToHashSet();
        return Scoped(Invoices, user).Where(r => r.Invoice.OutletId is { } id && outletIds.Contains(id));
    }

    public List<InvoiceListDto> InvoiceList(StoreUser user, int? shiftId = null)
        => InvoicesOf(user).Where(r => shiftId is null || r.ShiftId == shiftId)
            .OrderByDescending(r => r.Invoice.InvoiceDate).ThenByDescending(r => r.Invoice.Id)
            .Select(r => (InvoiceListDto)r.Invoice).ToList();

    public InvoiceDetailDto InvoiceDetail(StoreUser user, int id) => InvoiceRecordOf(user, id).Invoice;

    private InvoiceRecord InvoiceRecordOf(StoreUser user, int id)
        => InvoicesOf(user).FirstOrDefault(r => r.Invoice.Id == id) ?? throw new ApiProblemException($"Invoice {id} was not found.", 404, "Not found");

    public InvoiceDetailDto CreateInvoice(StoreUser user, CreateInvoiceDto request)
    {
        Validate(request);
        request.Items.ForEach(Validate);
        request.Payments.ForEach(Validate);
        if (request.Items.Count == 0) throw new ApiProblemException("Add at least one item to the bill.");
        var outlet = Outlet(user, request.OutletId);
        var originalRecord = request.IsSalesReturn && request.OriginalInvoiceId is > 0 ? InvoiceRecordOf(user, request.OriginalInvoiceId.Value) : null;
        var original = originalRecord?.Invoice;
        var customerId = request.CustomerId is > 0 ? request.CustomerId : originalRecord?.CustomerId;
        var customer = customerId is not null ? Find(Customers, user, c => c.Id == customerId, $"Customer {customerId}") : null;
        var taxExclusive = request.Tax > 0;
        var client = Clients.FirstOrDefault(c => c.Id == outlet.ClientTenantId);

        var lines = request.Items.Select(item =>
        {
            var (product, variant) = CatalogItem(user, item.ProductId, item.ProductVariantId);
            var lineTotal = item.Quantity * item.UnitPrice - item.Discount;
            var rate = product.TaxRate;
            var lineTax = Math.Round(taxExclusive ? lineTotal * rate / 100 : lineTotal * rate / (100 + rate), 2);
            return new SoldLine(product.Id, variant?.Id, product.Name, variant?.Name, product.CategoryName, item.UnitPrice, item.Discount,
                variant?.PurchasePrice ?? product.PurchasePrice, product.SalesCommissionPercent, new InvoiceItemDto
                {
                    ProductName = DisplayName(product, variant), HsnCode = product.HsnCode, GstType = product.GstType, TaxRate = rate,
                    Quantity = item.Quantity, LineTotal = taxExclusive ? lineTotal : lineTotal - lineTax, TaxAmount = lineTax
                });
        }).ToList();

        var subTotal = lines.Sum(l => l.Item.LineTotal);
        var tax = taxExclusive ? request.Tax : lines.Sum(l => l.Item.TaxAmount);
        var grandTotal = Math.Max(0, subTotal - request.Discount + tax);
        var payments = request.Payments.Count > 0
            ? request.Payments
            : request.AmountPaid > 0 ? [new CreateInvoicePaymentDto { Amount = request.AmountPaid, Method = request.PaymentMethod }] : [];
        var invoice = new InvoiceDetailDto
        {
            Id = NextId<InvoiceDetailDto>(), InvoiceNumber = NextSeriesToken(outlet, kot: false), OutletId = outlet.Id, OutletName = outlet.Name,
            AssignedStaffUserId = request.AssignedStaffUserId, AssignedStaffName = request.AssignedStaffName,
            InvoiceDate = request.InvoiceDate == default ? DateTime.UtcNow : request.InvoiceDate.ToUniversalTime(),
            CustomerName = customer?.Name ?? "Walk-in Customer", ServiceMode = request.ServiceMode, AssignedTo = request.AssignedTo, AssignedRole = request.AssignedRole,
            CustomerGstin = customer?.Gstin ?? string.Empty, CustomerLegalName = customer?.LegalName ?? string.Empty,
            PlaceOfSupply = customer is { PlaceOfSupply.Length: > 0 } ? customer.PlaceOfSupply : outlet.State,
            GstDocumentType = customer is { Gstin.Length: > 0 } ? "B2B" : "B2C",
            GstSupplyType = customer is { PlaceOfSupply.Length: > 0 } && !customer.PlaceOfSupply.Equals(client?.State ?? outlet.State, StringComparison.OrdinalIgnoreCase) ? "Inter-State" : "Intra-State",
            SubTotal = subTotal, Discount = request.Discount, CouponCode = request.CouponCode, CouponName = request.CouponName, Tax = tax, GrandTotal = grandTotal,
            IsSalesReturn = request.IsSalesReturn, OriginalInvoiceId = original?.Id, OriginalInvoiceNumber = original?.InvoiceNumber,
            RefundMethod = request.RefundMethod, RefundAmount = request.RefundAmount, RefundReferenceNumber = request.RefundReferenceNumber,
            RefundStatus = !request.IsSalesReturn ? string.Empty : request.RefundAmount >= grandTotal ? "Refunded" : request.RefundAmount > 0 ? "Partially refunded" : "Pending refund",
            ItemCount = lines.Sum(l => l.Item.Quantity),
            Items = lines.Select(l => l.Item).ToList(),
            Payments = payments.Select(p => new PaymentDto { Id = NextId<PaymentDto>(), PaymentDate = DateTime.UtcNow, Amount = p.Amount, Method = p.Method, ReferenceNumber = p.ReferenceNumber }).ToList()
        };
        SettlePayments(invoice);
        Invoices.Add(Own(new InvoiceRecord
        {
            Invoice = invoice, CustomerId = customer?.Id, Lines = lines,
            ShiftId = Shifts.FirstOrDefault(s => s.OutletId == outlet.Id && s.Status == "Open")?.Id
        }, outlet.ClientTenantId));

        foreach (var line in lines)
        {
            var (product, variant) = CatalogItem(user, line.ProductId, line.ProductVariantId);
            if (variant?.TrackStock ?? product.TrackStock)
            {
                MoveStock(outlet, product, variant, request.IsSalesReturn ? line.Item.Quantity : -line.Item.Quantity,
                    request.IsSalesReturn ? ReferenceType.Return : ReferenceType.Invoice, invoice.InvoiceNumber, request.IsSalesReturn ? "Sales return" : "Sale");
            }
        }

        return invoice;
    }

    private static void SettlePayments(InvoiceDetailDto invoice)
    {
        var paid = invoice.IsSalesReturn ? invoice.RefundAmount : invoice.Payments.Where(p => p.Method != PaymentMethod.Credit).Sum(p => p.Amount);
        invoice.PaidAmount = Math.Min(paid, invoice.GrandTotal);
        invoice.PaymentStatus = invoice.PaidAmount >= invoice.GrandTotal ? PaymentStatus.Paid : invoice.PaidAmount > 0 ? PaymentStatus.PartiallyPaid : PaymentStatus.Pending;
    }

    public InvoiceDetailDto CollectPayment(StoreUser user, int id, CollectInvoicePaymentDto request)
    {
        Validate(request);
        var invoice = InvoiceRecordOf(user, id).Invoice;
        if (invoice.IsSalesReturn) throw new ApiProblemException($"{invoice.InvoiceNumber} is a sales return; it takes no payment.");
        if (invoice.BalanceDue <= 0) throw new ApiProblemException($"{invoice.InvoiceNumber} is already settled.");
        if (request.Amount > invoice.BalanceDue) throw new ApiProblemException($"The payment is more than the balance due of {invoice.BalanceDue:0.00}.");
        invoice.Payments.Add(new PaymentDto { Id = NextId<PaymentDto>(), PaymentDate = DateTime.UtcNow, Amount = request.Amount, Method = request.Method, ReferenceNumber = request.ReferenceNumber });
        SettlePayments(invoice);
        return invoice;
    }
}
