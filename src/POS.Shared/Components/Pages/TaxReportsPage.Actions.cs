/*
 * Loads sales invoices and completed goods receipts for a chosen date range, derives GST
 * compliance warnings from them, and exports summaries as an Excel-openable file, a print window
 * or GSTR-1 style JSON through browser script calls. Initialization reads the user and tax
 * profile, then LoadAsync fetches the invoice list, filters it by date on the client, and fetches
 * each invoice's detail one request at a time. Receipt details are fetched the same way, but only
 * when the user may view purchase input tax credit. Across a load, _errorMessage keeps the first
 * failure because later ones are assigned with ??=.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// Holds the first failure message of the current load. LoadAsync clears it at the start, and
    /// later failures do not overwrite an earlier one.
    /// </summary>
    private string? _errorMessage;
    /// <summary>
    /// Set before the first awaited call in LoadAsync and cleared in its finally block, so early
    /// returns also clear it.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Rebuilt on every read from SalesInvoices and _grnDetails, so it always reflects the last
    /// load. Rows sharing area, document and message collapse to the first one; for example, two
    /// items on one invoice with the same product name and no HSN give a single row, while
    /// different product names give two rows.
    /// </summary>
    private List<ComplianceIssueRow> ComplianceIssues
    {
        get
        {
            var issues = new List<ComplianceIssueRow>();
            issues.AddRange(SalesInvoices
                .Where(invoice => invoice.GstDocumentType == "B2B" && string.IsNullOrWhiteSpace(invoice.CustomerGstin))
                .Select(invoice => new ComplianceIssueRow("GSTIN", invoice.InvoiceNumber, "B2B invoice is missing customer GSTIN.", "Update customer GSTIN and re-check the receipt.")));

            // Items are flattened together with their invoice number so each missing HSN points
            // back to its invoice.
            issues.AddRange(SalesInvoices
                .SelectMany(invoice => invoice.Items.Select(item => new { invoice.InvoiceNumber, item.ProductName, item.HsnCode, item.TaxRate, item.TaxAmount }))
                .Where(row => string.IsNullOrWhiteSpace(row.HsnCode))
                .Select(row => new ComplianceIssueRow("HSN", row.InvoiceNumber, $"{row.ProductName} is missing HSN.", "Update product HSN in item master.")));

            // Flags an item taxed at a positive rate whose tax amount is zero or negative; an 18%
            // item with 0 tax is listed.
            issues.AddRange(SalesInvoices
                .SelectMany(invoice => invoice.Items.Select(item => new { invoice.InvoiceNumber, item.ProductName, item.HsnCode, item.TaxRate, item.TaxAmount }))
                .Where(row => row.TaxRate > 0 && row.TaxAmount <= 0)
                .Select(row => new ComplianceIssueRow("Tax", row.InvoiceNumber, $"{row.ProductName} has GST rate but no tax amount.", "Review product tax rule and bill calculation.")));

            issues.AddRange(_grnDetails
                .Where(grn => grn.TaxTotal > 0 && string.IsNullOrWhiteSpace(grn.SupplierGstin))
                .Select(grn => new ComplianceIssueRow("GSTIN", grn.GrnNumber, $"Supplier {grn.SupplierName} has GST purchases but no GSTIN.", "Update supplier GSTIN before claiming ITC.")));

            issues.AddRange(_grnDetails
                .SelectMany(grn => grn.Lines.Select(line => new { grn.GrnNumber, line.ProductName, line.HsnCode, line.TaxRate, line.TaxAmount }))
                .Where(row => string.IsNullOrWhiteSpace(row.HsnCode))
                .Select(row => new ComplianceIssueRow("HSN", row.GrnNumber, $"{row.ProductName} is missing HSN on GRN line.", "Update GRN/product HSN before filing.")));

            // The threshold is inclusive. An interstate invoice of 500000 or more appears here and
            // also under the e-way bill check below.
            issues.AddRange(SalesInvoices
                .Where(invoice => invoice.GrandTotal >= 500000m)
                .Select(invoice => new ComplianceIssueRow("E-Invoice", invoice.InvoiceNumber, "High-value invoice detected.", "Check client turnover/e-invoice applicability before dispatch.")));

            issues.AddRange(SalesInvoices
                .Where(invoice => invoice.GrandTotal >= 50000 && IsInterState(invoice.PlaceOfSupply))
                .Select(invoice => new ComplianceIssueRow("E-Way Bill", invoice.InvoiceNumber, "Interstate high-value supply detected.", "Check e-way bill requirement for goods movement.")));

            return issues
                .GroupBy(row => new { row.Area, row.Document, row.Message })
                .Select(group => group.First())
                .OrderBy(row => row.Area)
                .ThenBy(row => row.Document)
                .ToList();
        }
    }

    /// <summary>
    /// Compares by substring, so a place of supply containing the profile's state name, in any
    /// case, counts as intra-state. Returns false when either value is blank, so missing data never
    /// raises an interstate warning.
    /// </summary>
    private bool IsInterState(string placeOfSupply)
    {
        return !string.IsNullOrWhiteSpace(placeOfSupply)
               && !string.IsNullOrWhiteSpace(_taxProfile.State)
               && !placeOfSupply.Contains(_taxProfile.State, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null type is treated as empty. Any type text containing one of the fragments, in any case,
    /// matches.
    /// </summary>
    private static bool IsNilExemptOrNonGst(string gstType)
    {
        var type = gstType ?? string.Empty;
        return type.Contains("nil", StringComparison.OrdinalIgnoreCase)
               || type.Contains("exempt", StringComparison.OrdinalIgnoreCase)
               || type.Contains("non", StringComparison.OrdinalIgnoreCase)
               || type.Contains("out of scope", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The order of checks decides the bucket: non or out of scope first, then exempt, then nil. A
    /// type of "Exempt" at rate 0 gives Exempt, a plain type at rate 18 with tax 0 gives Nil rated,
    /// and rate 5 with tax 10 gives Taxable.
    /// </summary>
    private static string TaxBucket(string gstType, decimal rate, decimal amount)
    {
        var type = gstType ?? string.Empty;
        if (type.Contains("non", StringComparison.OrdinalIgnoreCase) || type.Contains("out of scope", StringComparison.OrdinalIgnoreCase))
        {
            return "Non-GST";
        }

        if (type.Contains("exempt", StringComparison.OrdinalIgnoreCase))
        {
            return "Exempt";
        }

        return type.Contains("nil", StringComparison.OrdinalIgnoreCase) || rate <= 0 || amount <= 0
            ? "Nil rated"
            : "Taxable";
    }

    /// <summary>
    /// The permission check returns before any tax data is requested. The tax profile is loaded
    /// before LoadAsync so that state comparisons see it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CurrencyDisplay.LoadAsync();
        _currentUser = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        if (!CanViewGstReports)
        {
            return;
        }

        var taxProfile = await OwnerAdminApiClient.GetClientTaxProfileAsync();
        // A missing profile becomes an empty one, so later reads such as _taxProfile.State do not
        // hit a null object.
        _taxProfile = taxProfile.Data ?? new ClientTaxProfileDto();
        await LoadAsync();
        // Applied after LoadAsync because LoadAsync resets _errorMessage to null, which would
        // otherwise erase the profile error. A load error, if any, takes precedence.
        _errorMessage ??= taxProfile.ErrorMessage;
    }

    /// <summary>
    /// Sets the range from the first day of the current month through today, then reloads.
    /// </summary>
    private async Task SetThisMonthAsync()
    {
        _fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _toDate = DateTime.Today;
        await LoadAsync();
    }

    /// <summary>
    /// Re-checks permission because it is also reached from page actions, not only from
    /// initialization.
    /// </summary>
    private async Task LoadAsync()
    {
        if (!CanViewGstReports)
        {
            Snackbar.Add("You do not have permission to view GST reports.", Severity.Warning);
            return;
        }

        _isLoading = true;
        _errorMessage = null;
        // Forces a render so the loading state shows before the slower API calls start.
        await InvokeAsync(StateHasChanged);

        try
        {
            // With GST off, both lists are emptied. This return, like the later ones, still runs
            // the finally block.
            if (!GstEnabled)
            {
                _invoiceDetails = [];
                _grnDetails = [];
                return;
            }

            var invoicesResult = await InvoicesApiClient.GetAllAsync();
            if (!invoicesResult.IsSuccess)
            {
                _errorMessage = invoicesResult.ErrorMessage;
                _invoiceDetails = [];
            }
            else
            {
                // Dates are filtered here on the client, and the newest invoices come first, which
                // is the order their details load in.
                var selectedInvoiceIds = (invoicesResult.Data ?? [])
                    .Where(InSelectedPeriod)
                    .OrderByDescending(invoice => invoice.InvoiceDate)
                    .Select(invoice => invoice.Id)
                    .ToList();
                _invoiceDetails = await LoadInvoiceDetailsAsync(selectedInvoiceIds);
            }

            // Without purchase ITC permission, only receipt data is cleared and the loaded
            // invoices stay.
            if (!CanViewPurchaseItc)
            {
                _grnDetails = [];
                return;
            }

            // The end date is pushed to the last tick of that day, so a to date of the 31st covers
            // everything up to 23:59:59.9999999. Take is int.MaxValue so that no page limit is
            // requested.
            var grnResult = await GrnApiClient.GetGrnsAsync(new GrnFilterDto
            {
                Status = "Completed",
                FromDate = _fromDate,
                ToDate = _toDate?.Date.AddDays(1).AddTicks(-1),
                Take = int.MaxValue
            });
            if (!grnResult.IsSuccess)
            {
                // Uses ??= so an earlier invoice error stays the reported one.
                _errorMessage ??= grnResult.ErrorMessage;
                _grnDetails = [];
                return;
            }

            var grnIds = (grnResult.Data ?? []).Select(grn => grn.Id).ToList();
            _grnDetails = await LoadGrnDetailsAsync(grnIds);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Sends one request per id in sequence. Failed ids are skipped and only the first failure
    /// message is kept, so the result can be shorter than the id list.
    /// </summary>
    private async Task<List<InvoiceDetailDto>> LoadInvoiceDetailsAsync(IEnumerable<int> ids)
    {
        var details = new List<InvoiceDetailDto>();
        foreach (var id in ids)
        {
            var detail = await InvoicesApiClient.GetByIdAsync(id);
            if (detail.IsSuccess && detail.Data is not null)
            {
                details.Add(detail.Data);
            }
            else
            {
                _errorMessage ??= detail.ErrorMessage;
            }
        }

        return details;
    }

    /// <summary>
    /// Works like LoadInvoiceDetailsAsync, one request per receipt id, with failures skipped.
    /// </summary>
    private async Task<List<GrnDetailDto>> LoadGrnDetailsAsync(IEnumerable<int> ids)
    {
        var details = new List<GrnDetailDto>();
        foreach (var id in ids)
        {
            var detail = await GrnApiClient.GetGrnAsync(id);
            if (detail.IsSuccess && detail.Data is not null)
            {
                details.Add(detail.Data);
            }
            else
            {
                _errorMessage ??= detail.ErrorMessage;
            }
        }

        return details;
    }

    /// <summary>
    /// Invoice times are converted to local time before taking the date, and both ends are
    /// inclusive. A missing from or to date leaves that end open.
    /// </summary>
    private bool InSelectedPeriod(InvoiceListDto invoice)
    {
        var invoiceDate = invoice.InvoiceDate.ToLocalTime().Date;
        var from = _fromDate?.Date ?? DateTime.MinValue.Date;
        var to = _toDate?.Date ?? DateTime.MaxValue.Date;
        return invoiceDate >= from && invoiceDate <= to;
    }

    /// <summary>
    /// The file content is the same HTML used for printing, saved with an .xls name and an Excel
    /// content type. The file name carries the local time to the minute.
    /// </summary>
    private async Task ExportExcelAsync()
    {
        if (!CanExportGstReports)
        {
            Snackbar.Add("You do not have permission to export GST reports.", Severity.Warning);
            return;
        }

        if (!GstEnabled)
        {
            Snackbar.Add("GST is disabled for this client.", Severity.Info);
            return;
        }

        var content = BuildPrintHtml();
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", $"gst-report-{DateTime.Now:yyyyMMdd-HHmm}.xls", content, "application/vnd.ms-excel;charset=utf-8");
        Snackbar.Add("GST report Excel downloaded.", Severity.Success);
    }

    private async Task ExportGstr1JsonAsync()
    {
        if (!CanExportGstReports)
        {
            Snackbar.Add("You do not have permission to export GST reports.", Severity.Warning);
            return;
        }

        if (!GstEnabled)
        {
            Snackbar.Add("GST is disabled for this client.", Severity.Info);
            return;
        }

        // The JSON is built from the currently loaded rows. No reload happens before export.
        var json = BuildGstr1Json();
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", $"gstr1-{DateTime.Now:yyyyMMdd-HHmm}.json", json, "application/json;charset=utf-8");
        Snackbar.Add("GSTR-1 JSON exported for accountant review.", Severity.Success);
    }

    /// <summary>
    /// Each import replaces the previously imported 2B rows.
    /// </summary>
    private async Task ImportGstr2bAsync(InputFileChangeEventArgs args)
    {
        if (!CanReconcileGst)
        {
            Snackbar.Add("You do not have permission to reconcile GSTR-2B.", Severity.Warning);
            return;
        }

        var file = args.File;
        if (file is null)
        {
            return;
        }

        try
        {
            // Reading is capped at 10 MB. A larger file makes the read throw, and the catch below
            // reports it.
            await using var stream = file.OpenReadStream(10 * 1024 * 1024);
            using var reader = new StreamReader(stream);
            var content = await reader.ReadToEndAsync();
            _gstr2bRows = ParseGstr2bRows(content);
            Snackbar.Add(_gstr2bRows.Count == 0
                ? "No supplier invoices found in the selected GSTR-2B JSON."
                : $"Imported {_gstr2bRows.Count} GSTR-2B invoice(s).",
                _gstr2bRows.Count == 0 ? Severity.Warning : Severity.Success);
        }
        catch (Exception ex)
        {
            // Any read or parse failure clears earlier imported rows rather than keeping stale
            // data.
            _gstr2bRows = [];
            Snackbar.Add($"Could not read GSTR-2B JSON: {ex.Message}", Severity.Warning);
        }
    }

    private Task GoBackAsync()
    {
        NavigationManager.NavigateTo("/reports");
        return Task.CompletedTask;
    }

    private async Task ExportPdfAsync()
    {
        if (!CanExportGstReports)
        {
            Snackbar.Add("You do not have permission to export GST reports.", Severity.Warning);
            return;
        }

        if (!GstEnabled)
        {
            Snackbar.Add("GST is disabled for this client.", Severity.Info);
            return;
        }

        // The script result reports whether the print window opened, and a false result leads to
        // the popup warning.
        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", "GST Report", BuildPrintHtml(), "report");
        Snackbar.Add(opened
            ? "GST report opened for PDF export."
            : "Browser blocked the export window. Allow popups and try again.",
            opened ? Severity.Success : Severity.Warning);
    }

    private string BuildGstr1Json()
    {
        // fp is the month and four-digit year of the from date, or of today when no from date is
        // set; a from date in April gives "04" followed by the year.
        var model = new
        {
            gstin = _taxProfile.Gstin,
            fp = _fromDate?.ToString("MMyyyy") ?? DateTime.Today.ToString("MMyyyy"),
            fetchedAtUtc = DateTime.Now,
            reportingMonth = PeriodLabel,
            b2b = Gstr1B2BRows.Select(GstrJsonRow),
            b2cl = Gstr1B2CLRows.Select(GstrJsonRow),
            b2cs = Gstr1B2CSRows.Select(GstrJsonRow),
            cdnr = Gstr1CreditDebitNoteRows.Select(GstrJsonRow),
            nilExempt = Gstr1NilExemptRows.Select(row => new { row.Bucket, row.Taxable, row.Quantity }),
            hsn = HsnRows.Select(row => new { row.HsnCode, row.Quantity, row.Taxable, row.Tax }),
            note = "Structured GSTR-1 review export. Accountant should validate with GST portal/offline utility before filing."
        };

        return JsonSerializer.Serialize(model, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Converts document dates to local time and formats them day-month-year, matching how the
    /// period filter treats invoice dates.
    /// </summary>
    private object GstrJsonRow(ReturnRegisterRow row) => new
    {
        documentNumber = row.DocumentNumber,
        documentDate = row.DocumentDate.ToLocalTime().ToString("dd-MM-yyyy"),
        documentType = row.DocumentType,
        party = row.PartyName,
        gstin = row.PartyGstin,
        placeOfSupply = row.PlaceOfSupply,
        taxable = row.Taxable,
        tax = row.Tax,
        total = row.Total
    };
}
