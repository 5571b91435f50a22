/*
 * Defines the inventory page's fixed option labels (tab keys, stock filters, ageing buckets,
 * reorder priorities) and the per-instance state the page works from. That state covers injected
 * API clients, loaded outlets, rules, audit logs and ledger lines, pending tax-mapping edits, busy
 * flags and the currently selected filters. Filter and bucket selections default to an "All" value
 * that is also the first entry of their option arrays.
 */
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Inventory workspace covering stock adjustments, stock levels, HSN tax mapping, audit, ageing and reports.
/// </summary>
[Authorize]
[Layout(typeof(POS.Shared.Components.Layout.PosMainLayout))]
[Route("/inventory")]
public partial class InventoryPage : ComponentBase
{
    /// <summary>
    /// Tab keys are plain lowercase strings, so anything comparing against them must use these
    /// exact values.
    /// </summary>
    private const string InventoryAdjustmentsTab = "adjustments";
    private const string InventoryStockTab = "stock";
    private const string InventoryHsnTab = "hsn";
    private const string InventoryAuditTab = "audit";
    private const string InventoryAgeingTab = "ageing";
    private const string InventoryReportsTab = "reports";
    /// <summary>
    /// This value, AllBuckets, AllPriorities and AllSuppliers all hold the same text "All", so they
    /// compare equal as strings.
    /// </summary>
    private const string AllItemsFilter = "All";
    private const string UnmappedHsnFilter = "Unmapped HSN";
    private const string AvailableFilter = "Available";
    private const string LowInventoryFilter = "Low Inventory";
    private const string OutOfStockFilter = "Out of Stock";
    private const string NearExpiryFilter = "Near Expiry";
    private const string ExpiredFilter = "Expired";
    private const string InactiveFilter = "Inactive";
    private const string AllBuckets = "All";
    private const string FreshBucket = "Fresh";
    private const string WatchBucket = "Watch";
    private const string SlowBucket = "Slow";
    private const string DormantBucket = "Dormant";

    private const string AllPriorities = "All";
    private const string AllSuppliers = "All";
    private const string UrgentPriority = "Urgent";
    private const string HighPriority = "High";
    private const string WatchPriority = "Watch";

    /// <summary>
    /// The null! initializers only silence nullable warnings, and Blazor's injection assigns these
    /// properties before lifecycle methods run.
    /// </summary>
    [Inject] private IClientAuthService AuthService { get; set; } = null!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = null!;
    [Inject] private InventoryApiClient InventoryApiClient { get; set; } = null!;

    private List<OutletDto> _outlets = [];
    private InventoryAdjustmentDto _adjustment = new();
    private InventoryOverviewDto _overview = new();
    private List<ApprovalRuleDto> _approvalRules = [];
    private List<TaxRuleDto> _taxRules = [];
    private List<InventoryAuditLogDto> _auditLogs = [];
    private List<StockLedgerLineDto> _ledger = [];
    /// <summary>
    /// readonly fixes only the dictionary reference, so entries can still be added, replaced or
    /// removed.
    /// </summary>
    private readonly Dictionary<string, InventoryTaxMappingDto> _taxEdits = [];
    private string? _selectedItemKey;
    private string? _ledgerItemKey;
    private string? _errorMessage;
    private int _bulkTaxRuleId;
    private int? _ledgerOutletId;
    private DateTime? _ledgerFromDate;
    private DateTime? _ledgerToDate;
    private bool _isSaving;
    private string? _savingTaxKey;
    private string? _savingAvailabilityKey;
    private bool _isLoading;
    private bool _isBulkSaving;

    /// <summary>
    /// Being const, the value 7 is copied into each use at compile time, so changing it requires a
    /// rebuild of dependent code.
    /// </summary>
    private const int NearExpiryDays = 7;
    /// <summary>
    /// Each array lists its options with the "All" choice first, and being static readonly it is
    /// shared by every page instance, though its elements remain writable.
    /// </summary>
    private static readonly string[] StockFilters = [AllItemsFilter, UnmappedHsnFilter, AvailableFilter, LowInventoryFilter, OutOfStockFilter, NearExpiryFilter, ExpiredFilter, InactiveFilter];
    private static readonly string[] Buckets = [AllBuckets, FreshBucket, WatchBucket, SlowBucket, DormantBucket];
    private static readonly string[] Priorities = [AllPriorities, UrgentPriority, HighPriority, WatchPriority];

    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    private MudTabs? _tabs;
    private bool _canViewTaxSetup;
    /// <summary>
    /// Starts at AllItemsFilter, which is StockFilters[0], so the initial selection is the first
    /// listed option.
    /// </summary>
    private string _stockFilter = AllItemsFilter;
    private string? _search;
    private InventoryAgeingReportDto? _ageing;
    /// <summary>
    /// Starts at AllBuckets, the first entry of Buckets, matching the stock filter's default
    /// pattern.
    /// </summary>
    private string _bucketFilter = AllBuckets;
    private InventoryValuationDto? _valuation;
    private InventoryReorderReportDto? _reorder;
    /// <summary>
    /// Both reorder filters start at "All". AllPriorities is Priorities[0], while AllSuppliers has
    /// no option array here.
    /// </summary>
    private string _priorityFilter = AllPriorities;
    private string _supplierFilter = AllSuppliers;
}
