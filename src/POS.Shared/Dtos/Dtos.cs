/*
 * Plain property classes with no behavior beyond one computed balance carry inventory,
 * stock-movement, invoice, payment, sales-report and profit-and-loss data. The input shapes
 * (inventory adjustment, availability, invoice creation, item lines and payment entries) carry
 * DataAnnotations attributes that only take effect when a validator runs over them. The output and
 * report shapes carry no attributes, so every total, margin and percentage in them is stored as
 * given and never derived here. Lists start as empty lists and most strings start as empty or a
 * fixed label, so a freshly constructed object has no nulls there. Two classes extend a base to
 * add fields: one adds ledger columns to a stock movement, the other adds line items and payments
 * to an invoice summary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using POS.Shared.Enums;

namespace POS.Shared.Dtos
{
    /// <summary>
    /// The counts and the two lists are set independently, so nothing here keeps
    /// TotalTrackedProducts or LowStockCount equal to anything derived from Products.
    /// </summary>
    public class InventoryOverviewDto
    {
        public int TotalTrackedProducts { get; set; }
        public int LowStockCount { get; set; }
        /// <summary>
        /// The target-typed new() gives each instance its own empty list, so readers can enumerate
        /// it without a null check unless a caller assigns null.
        /// </summary>
        public List<InventoryProductDto> Products { get; set; } = new();
        public List<StockMovementDto> RecentMovements { get; set; } = new();
    }

    public class InventoryProductDto
    {
        public int ProductId { get; set; }
        /// <summary>
        /// A null variant id means no variant was given. The ProductId plus nullable
        /// ProductVariantId pair recurs across these classes as the item key.
        /// </summary>
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public decimal CessRate { get; set; }
        public string GstType { get; set; } = string.Empty;
        public bool TrackStock { get; set; }
        /// <summary>
        /// These are plain ints with no range attribute, so zero and negative values pass through
        /// unchanged.
        /// </summary>
        public int Quantity { get; set; }
        public int ReorderLevel { get; set; }
        public bool IsActive { get; set; }
    }

    public class StockMovementDto
    {
        public int Id { get; set; }
        public int OutletId { get; set; }
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public StockMovementType MovementType { get; set; }
        public ReferenceType ReferenceType { get; set; }
        public int Quantity { get; set; }
        public string Reason { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Validated input for a stock change. Only the ids, Quantity and Reason carry attributes.
    /// </summary>
    public class InventoryAdjustmentDto
    {
        /// <summary>
        /// Range(1, int.MaxValue) makes the default 0 fail validation, so a caller must supply a
        /// real positive id.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int OutletId { get; set; }

        [Range(1, int.MaxValue)]
        public int ProductId { get; set; }

        /// <summary>
        /// There is no attribute here, so null passes validation, and so do 0 and negative values.
        /// </summary>
        public int? ProductVariantId { get; set; }

        /// <summary>
        /// These defaults apply whenever the caller omits the field. An object built without
        /// setting them is recorded as an adjustment with a manual-adjustment reference.
        /// </summary>
        public StockMovementType MovementType { get; set; } = StockMovementType.Adjustment;
        public ReferenceType ReferenceType { get; set; } = ReferenceType.ManualAdjustment;

        /// <summary>
        /// Quantity must be at least 1. A negative value fails validation, so a sign cannot carry
        /// direction; that has to come from MovementType.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int Quantity { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only strings by default, so the string.Empty
        /// initializer fails until a reason is set. StringLength caps it at 250 characters.
        /// </summary>
        [Required]
        [StringLength(250)]
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>
    /// Only ProductId is validated. IsActive defaults to false, so a request that omits it reads as
    /// inactive.
    /// </summary>
    public class InventoryAvailabilityDto
    {
        [Range(1, int.MaxValue)]
        public int ProductId { get; set; }

        public int? ProductVariantId { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// This has no validation. Rates default to 0 and the strings default to empty when unset.
    /// </summary>
    public class InventoryTaxMappingDto
    {
        public int ProductId { get; set; }
        public string HsnCode { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public decimal CessRate { get; set; }
        public string GstType { get; set; } = string.Empty;
    }

    public class InventoryAuditLogDto
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
        public string ChangedByName { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// This filter has no attributes. ProductId and Take stay 0 when omitted, and the nullable
    /// outlet and date bounds stay null, meaning no value was given.
    /// </summary>
    public class StockLedgerFilterDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public int? OutletId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int Take { get; set; }
    }

    /// <summary>
    /// This inherits every movement field and adds InQuantity, OutQuantity and BalanceAfter. All
    /// three are plain settable values, and nothing here computes the running balance.
    /// </summary>
    public class StockLedgerLineDto : StockMovementDto
    {
        public int InQuantity { get; set; }
        public int OutQuantity { get; set; }
        public int BalanceAfter { get; set; }
    }

    /// <summary>
    /// Totals are set alongside Rows and Categories but are not summed from them here. For example,
    /// TotalPotentialMargin is not computed as TotalRetailValue minus TotalCostValue.
    /// </summary>
    public class InventoryValuationDto
    {
        public int TotalItems { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalCostValue { get; set; }
        public decimal TotalRetailValue { get; set; }
        public decimal TotalPotentialMargin { get; set; }
        public List<InventoryValuationRowDto> Rows { get; set; } = new();
        public List<InventoryValuationCategoryDto> Categories { get; set; } = new();
    }

    public class InventoryValuationRowDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal SellingPrice { get; set; }
        /// <summary>
        /// CostValue, RetailValue and PotentialMargin are stored fields. Nothing here multiplies
        /// Quantity by PurchasePrice or SellingPrice, so the producer sets each one.
        /// </summary>
        public decimal CostValue { get; set; }
        public decimal RetailValue { get; set; }
        public decimal PotentialMargin { get; set; }
    }

    public class InventoryValuationCategoryDto
    {
        public string CategoryName { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public int Quantity { get; set; }
        public decimal CostValue { get; set; }
        public decimal RetailValue { get; set; }
        public decimal PotentialMargin { get; set; }
    }

    /// <summary>
    /// The item counts and stock values are stored separately from Rows and Buckets, with no
    /// aggregation in this class.
    /// </summary>
    public class InventoryAgeingReportDto
    {
        public int TotalItems { get; set; }
        public int DormantItems { get; set; }
        public int SlowMovingItems { get; set; }
        public decimal DormantStockValue { get; set; }
        public decimal SlowMovingStockValue { get; set; }
        public List<InventoryAgeingRowDto> Rows { get; set; } = new();
        public List<InventoryAgeingBucketDto> Buckets { get; set; } = new();
    }

    public class InventoryAgeingRowDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public string Barcode { get; set; } = string.Empty;
        public string BrandName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string ProductCode { get; set; } = string.Empty;
        public string Uom { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public string GstType { get; set; } = string.Empty;
        public int ExpiryAlertDays { get; set; }
        public int Quantity { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal StockValue { get; set; }
        /// <summary>
        /// The dates are nullable but DaysSinceLastSale is a non-nullable int. That means the day
        /// count alone cannot show that LastSoldAt is null.
        /// </summary>
        public DateTime? LastSoldAt { get; set; }
        public DateTime? LastReceivedAt { get; set; }
        public int DaysSinceLastSale { get; set; }
        public int QuantitySold30Days { get; set; }
        public int QuantitySold90Days { get; set; }
        /// <summary>
        /// Bucket and Recommendation are free text. They are not constrained to the values used in
        /// InventoryAgeingBucketDto.Bucket.
        /// </summary>
        public string Bucket { get; set; } = string.Empty;
        public string Recommendation { get; set; } = string.Empty;
    }

    public class InventoryAgeingBucketDto
    {
        public string Bucket { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public int Quantity { get; set; }
        public decimal StockValue { get; set; }
    }

    /// <summary>
    /// These are headline totals for a reorder suggestion list, stored alongside the per-supplier
    /// groups and rows rather than derived from them.
    /// </summary>
    public class InventoryReorderReportDto
    {
        public int TotalSuggestedItems { get; set; }
        public int UrgentItems { get; set; }
        public int SuggestedOrderQuantity { get; set; }
        public decimal EstimatedPurchaseCost { get; set; }
        public List<InventoryReorderSupplierGroupDto> SupplierGroups { get; set; } = new();
        public List<InventoryReorderRowDto> Rows { get; set; } = new();
    }

    public class InventoryReorderSupplierGroupDto
    {
        /// <summary>
        /// SupplierId can be null while SupplierName still defaults to an empty string, so a name
        /// is present even when no id is.
        /// </summary>
        public int? SupplierId { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public int SuggestedOrderQuantity { get; set; }
        public decimal EstimatedPurchaseCost { get; set; }
        public int UrgentItems { get; set; }
    }

    public class InventoryReorderRowDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public int? SupplierId { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public int ReorderLevel { get; set; }
        public int SuggestedQuantity { get; set; }
        public decimal EstimatedPurchaseCost { get; set; }
        /// <summary>
        /// Priority is an unconstrained string. UrgentItems elsewhere is a separate stored count,
        /// not computed from it.
        /// </summary>
        public string Priority { get; set; } = string.Empty;
    }

    /// <summary>
    /// These defaults fill fields such as the customer and service labels when they are not set. A
    /// deserializer that builds the object through its parameterless constructor keeps them when
    /// the field is absent.
    /// </summary>
    public class InvoiceListDto
    {
        public int Id { get; set; }
        public string InvoiceNumber { get; set; } = string.Empty;
        public int? OutletId { get; set; }
        public string OutletName { get; set; } = string.Empty;
        public int? AssignedStaffUserId { get; set; }
        public string? AssignedStaffName { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string CustomerName { get; set; } = "Walk-in Customer";
        public string ServiceMode { get; set; } = "Counter Sale";
        public string AssignedTo { get; set; } = "Counter Desk";
        public string AssignedRole { get; set; } = "Counter Desk";
        public string CustomerGstin { get; set; } = string.Empty;
        public string CustomerLegalName { get; set; } = string.Empty;
        public string PlaceOfSupply { get; set; } = string.Empty;
        /// <summary>
        /// The GST document and supply type default to the literal labels "B2C" and "Intra-State"
        /// rather than to empty.
        /// </summary>
        public string GstDocumentType { get; set; } = "B2C";
        public string GstSupplyType { get; set; } = "Intra-State";
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public string? CouponCode { get; set; }
        public string? CouponName { get; set; }
        public decimal Tax { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// This is computed on every read and has no setter. It clamps at zero, so overpayment
        /// never shows as negative. For example, GrandTotal 100 and PaidAmount 40 gives 60, while
        /// GrandTotal 100 and PaidAmount 120 gives Math.Max(0, -20) = 0.
        /// </summary>
        public decimal BalanceDue => Math.Max(0, GrandTotal - PaidAmount);
        public PaymentStatus PaymentStatus { get; set; }
        public bool IsSalesReturn { get; set; }
        public int? OriginalInvoiceId { get; set; }
        public string? OriginalInvoiceNumber { get; set; }
        public string RefundStatus { get; set; } = string.Empty;
        /// <summary>
        /// This is nullable, unlike the non-nullable PaymentMethod on payments, so an invoice can
        /// exist without any refund method.
        /// </summary>
        public PaymentMethod? RefundMethod { get; set; }
        public decimal RefundAmount { get; set; }
        public string? RefundReferenceNumber { get; set; }
        /// <summary>
        /// ItemCount is a stored number. In the derived detail class it is not tied to Items.Count.
        /// </summary>
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// This adds the item and payment lists to every summary field, including the computed
    /// BalanceDue.
    /// </summary>
    public class InvoiceDetailDto : InvoiceListDto
    {
        public List<InvoiceItemDto> Items { get; set; } = new();
        public List<PaymentDto> Payments { get; set; } = new();
    }

    public class InvoiceItemDto
    {
        public string ProductName { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public string GstType { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public decimal TaxAmount { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// LineTotal and TaxAmount are stored as given. They are not derived from Quantity and
        /// TaxRate here.
        /// </summary>
        public decimal LineTotal { get; set; }
    }

    public class PaymentDto
    {
        public int Id { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethod Method { get; set; }
        public string? ReferenceNumber { get; set; }
    }

    /// <summary>
    /// This is the request shape for a new invoice or sales return. Only the discount, tax and
    /// amount-paid figures carry ranges, and nested items and payments are validated only if the
    /// validator recurses into them.
    /// </summary>
    public class CreateInvoiceDto
    {
        public int? OutletId { get; set; }
        public int? CustomerId { get; set; }

        /// <summary>
        /// DateTime.UtcNow is evaluated once per instance at construction, so an omitted date
        /// becomes the UTC time the object was created.
        /// </summary>
        public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;

        public string ServiceMode { get; set; } = "Counter Sale";
        public string AssignedTo { get; set; } = "Counter Desk";
        public string AssignedRole { get; set; } = "Counter Desk";

        /// <summary>
        /// The bounds are inclusive, so 0 is allowed and negative discounts fail validation.
        /// </summary>
        [Range(0, 999999)]
        public decimal Discount { get; set; }

        [Range(0, 999999)]
        public decimal Tax { get; set; }
        
        /// <summary>
        /// AmountPaid and the Payments list both exist on this request, and no attribute here
        /// requires them to agree.
        /// </summary>
        [Range(0, 999999)]
        public decimal AmountPaid { get; set; }

        public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
        public string? CouponCode { get; set; }
        public string? CouponName { get; set; }

        /// <summary>
        /// The return flag, original invoice id and refund fields are independent. No attribute
        /// makes OriginalInvoiceId or a refund method required when IsSalesReturn is true.
        /// </summary>
        public bool IsSalesReturn { get; set; }
        public int? OriginalInvoiceId { get; set; }
        public PaymentMethod? RefundMethod { get; set; }
        public decimal RefundAmount { get; set; }
        public string? RefundReferenceNumber { get; set; }
        public int? AssignedStaffUserId { get; set; }
        public string? AssignedStaffName { get; set; }
        public List<CreateInvoicePaymentDto> Payments { get; set; } = new();
        public List<CreateInvoiceItemDto> Items { get; set; } = new();
    }

    public class CreateInvoicePaymentDto
    {
        /// <summary>
        /// The 0.01 lower bound rejects zero and negative payment amounts. Amounts above 999999
        /// also fail.
        /// </summary>
        [Range(0.01, 999999)]
        public decimal Amount { get; set; }
        public PaymentMethod Method { get; set; } = PaymentMethod.Cash;
        public string? ReferenceNumber { get; set; }
    }

    /// <summary>
    /// This has the same fields and constraints as CreateInvoicePaymentDto but is a separate type,
    /// so changes to one do not carry over to the other.
    /// </summary>
    public class CollectInvoicePaymentDto
    {
        [Range(0.01, 999999)]
        public decimal Amount { get; set; }
        public PaymentMethod Method { get; set; } = PaymentMethod.Cash;
        public string? ReferenceNumber { get; set; }
    }

    public class CreateInvoiceItemDto
    {
        /// <summary>
        /// The item must name a product id of at least 1. The variant id is unvalidated and
        /// optional.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int ProductId { get; set; }

        public int? ProductVariantId { get; set; }

        [Range(1, int.MaxValue)]
        public int Quantity { get; set; }

        /// <summary>
        /// A minimum of 0.01 rejects zero-priced lines. Discount allows 0, and its upper bound is
        /// fixed rather than tied to UnitPrice times Quantity.
        /// </summary>
        [Range(0.01, 999999)]
        public decimal UnitPrice { get; set; }

        [Range(0, 999999)]
        public decimal Discount { get; set; }

        /// <summary>
        /// This starts empty. Its length is not checked against Quantity here.
        /// </summary>
        public List<string> SerialNumbers { get; set; } = new();
    }

    /// <summary>
    /// Period defaults to the string "Today". The explicit date bounds and outlet are null unless
    /// supplied.
    /// </summary>
    public class SalesReportRequestDto
    {
        public string Period { get; set; } = "Today";
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int? OutletId { get; set; }
    }

    /// <summary>
    /// The echoed range fields and every breakdown list start empty or defaulted. Summary is
    /// constructed eagerly, so it is never null on a new instance.
    /// </summary>
    public class SalesReportDto
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Period { get; set; } = "Today";
        public string RangeLabel { get; set; } = string.Empty;
        public SalesReportSummaryDto Summary { get; set; } = new();
        public List<SalesPaymentBreakdownDto> Payments { get; set; } = new();
        public List<SalesTaxBreakdownDto> Taxes { get; set; } = new();
        public List<TopSellingItemDto> TopItems { get; set; } = new();
        public List<SalesCouponBreakdownDto> Coupons { get; set; } = new();
        public List<SalesDailyTrendDto> DailyTrend { get; set; } = new();
        public List<DailyOutletReconciliationDto> DailyReconciliation { get; set; } = new();
        public List<EmployeeCommissionSummaryDto> EmployeeCommissions { get; set; } = new();
    }

    /// <summary>
    /// Every figure here is a stored value. For example, NetSalesBeforeTax, CreditDue and
    /// AverageBill are not computed from the other fields in this class.
    /// </summary>
    public class SalesReportSummaryDto
    {
        public int InvoiceCount { get; set; }
        public int ReturnCount { get; set; }
        public int QuantitySold { get; set; }
        public int QuantityReturned { get; set; }
        public decimal GrossSales { get; set; }
        public decimal BillDiscount { get; set; }
        public decimal LineDiscount { get; set; }
        public decimal ManualDiscount { get; set; }
        public decimal CouponDiscount { get; set; }
        public decimal NetSalesBeforeTax { get; set; }
        public decimal Tax { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal CreditDue { get; set; }
        public decimal ReturnAmount { get; set; }
        public decimal RefundedAmount { get; set; }
        public decimal AverageBill { get; set; }
        public decimal OperatingExpenses { get; set; }
        public decimal OperatingExpenseTax { get; set; }
        /// <summary>
        /// This is a separate stored field. It is not derived here from NetSalesBeforeTax minus
        /// OperatingExpenses.
        /// </summary>
        public decimal NetSalesAfterOperatingExpenses { get; set; }
    }

    public class SalesTaxBreakdownDto
    {
        public string GstType { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public int LineCount { get; set; }
        public decimal TaxableAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }

    public class SalesCouponBreakdownDto
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int Redemptions { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal SalesAfterDiscount { get; set; }
    }

    public class SalesDailyTrendDto
    {
        public DateTime Date { get; set; }
        public int InvoiceCount { get; set; }
        public decimal Discount { get; set; }
        public decimal Tax { get; set; }
        public decimal GrandTotal { get; set; }
    }

    /// <summary>
    /// CashVariance and ShiftSalesVariance are stored next to ExpectedCash and CountedCash, not
    /// calculated from them. ReconciliationStatus is free text.
    /// </summary>
    public class DailyOutletReconciliationDto
    {
        public DateTime BusinessDate { get; set; }
        public string OutletName { get; set; } = string.Empty;
        public int InvoiceCount { get; set; }
        public int ReturnCount { get; set; }
        public decimal NetSales { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal OperatingExpenses { get; set; }
        public decimal NetProfit { get; set; }
        public decimal ExpectedCash { get; set; }
        public decimal CountedCash { get; set; }
        public decimal CashVariance { get; set; }
        public decimal ShiftSalesVariance { get; set; }
        public string ReconciliationStatus { get; set; } = string.Empty;
    }

    /// <summary>
    /// StaffUserId is nullable while EmployeeName defaults to empty, so a row can carry a name with
    /// no user id.
    /// </summary>
    public class EmployeeCommissionSummaryDto
    {
        public int? StaffUserId { get; set; }
        public string EmployeeName { get; set; } = string.Empty;
        public string EmployeeRole { get; set; } = string.Empty;
        public int InvoiceCount { get; set; }
        public int UnitsSold { get; set; }
        public decimal EligibleSales { get; set; }
        public decimal GrossCommission { get; set; }
        public decimal ReturnReversal { get; set; }
        /// <summary>
        /// NetCommission is stored, not computed here as GrossCommission minus ReturnReversal.
        /// </summary>
        public decimal NetCommission { get; set; }
    }

    public class SalesPaymentBreakdownDto
    {
        public PaymentMethod Method { get; set; }
        public string MethodName { get; set; } = string.Empty;
        public int Transactions { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Percentage is a stored decimal. This class does not fix its scale, whether 0 to 1 or 0
        /// to 100.
        /// </summary>
        public decimal Percentage { get; set; }
    }

    public class TopSellingItemDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string? VariantName { get; set; }
        public string HsnCode { get; set; } = string.Empty;
        public int SoldQuantity { get; set; }
        public int ReturnedQuantity { get; set; }
        /// <summary>
        /// NetQuantity and NetSales are stored. They are not derived from SoldQuantity minus
        /// ReturnedQuantity or from GrossSales.
        /// </summary>
        public int NetQuantity { get; set; }
        public decimal GrossSales { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal NetSales { get; set; }
    }

    /// <summary>
    /// Period defaults to "Month" here, unlike the "Today" default on the sales report. Summary and
    /// the lists start non-null.
    /// </summary>
    public class ProfitLossReportDto
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Period { get; set; } = "Month";
        public string RangeLabel { get; set; } = string.Empty;
        public ProfitLossSummaryDto Summary { get; set; } = new();
        public List<ProfitLossLineDto> Lines { get; set; } = new();
        public List<ProfitLossCategoryDto> Categories { get; set; } = new();
        public List<ProfitLossExpenseCategoryDto> OperatingExpenses { get; set; } = new();
    }

    public class ProfitLossSummaryDto
    {
        public decimal GrossSales { get; set; }
        public decimal SalesReturns { get; set; }
        public decimal Discounts { get; set; }
        public decimal NetRevenue { get; set; }
        public decimal TaxCollected { get; set; }
        public decimal CostOfGoodsSold { get; set; }
        public decimal GrossProfit { get; set; }
        /// <summary>
        /// Both margin percentages are stored values. Nothing here divides profit by revenue, so a
        /// zero NetRevenue leaves the division to whoever fills these fields.
        /// </summary>
        public decimal GrossMarginPercent { get; set; }
        public decimal OperatingExpenses { get; set; }
        public decimal OperatingExpenseTax { get; set; }
        public decimal NetProfit { get; set; }
        public decimal NetMarginPercent { get; set; }
        public decimal RefundedAmount { get; set; }
        public int InvoiceCount { get; set; }
        public int ReturnCount { get; set; }
    }
}
