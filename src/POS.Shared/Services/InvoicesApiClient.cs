/*
 * Client-side wrapper for the invoice endpoints: listing all invoices or those of one shift,
 * fetching a single invoice, two reports, creating an invoice and collecting a payment. Each
 * method gets an authorized HttpClient from ApiClientHelper inside a lambda and passes that
 * lambda, with a label, to ApiClientHelper.ExecuteAsync, which produces the ApiResult. Both report
 * calls share BuildReportQuery to turn a SalesReportRequestDto into the query string. Posts check
 * the response status before reading the returned InvoiceDetailDto.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class InvoicesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<List<InvoiceListDto>>> GetAllAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var invoices = await client.GetFromJsonAsync<List<InvoiceListDto>>("api/invoices", cancellationToken);
            // A JSON null body becomes an empty list, and the shift query below applies the same
            // rule.
            return invoices ?? [];
        }, "Invoices");

    public Task<ApiResult<List<InvoiceListDto>>> GetByShiftAsync(int shiftId, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var invoices = await client.GetFromJsonAsync<List<InvoiceListDto>>($"api/invoices/shift/{shiftId}", cancellationToken);
            return invoices ?? [];
        }, "Shift invoices");

    public Task<ApiResult<InvoiceDetailDto>> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // There is no fallback, so a JSON null body results in a null detail inside the
            // result.
            return await client.GetFromJsonAsync<InvoiceDetailDto>($"api/invoices/{id}", cancellationToken);
        }, "Invoice detail");

    public Task<ApiResult<SalesReportDto>> GetSalesReportAsync(SalesReportRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var report = await client.GetFromJsonAsync<SalesReportDto>(
                "api/invoices/reports/sales?" + BuildReportQuery(request),
                cancellationToken);
            // A null report body is replaced with an empty SalesReportDto. The profit-loss call
            // does the same with its own DTO.
            return report ?? new SalesReportDto();
        }, "Sales report");

    public Task<ApiResult<ProfitLossReportDto>> GetProfitLossReportAsync(SalesReportRequestDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var report = await client.GetFromJsonAsync<ProfitLossReportDto>(
                "api/invoices/reports/profit-loss?" + BuildReportQuery(request),
                cancellationToken);
            return report ?? new ProfitLossReportDto();
        }, "Profit loss report");

    public Task<ApiResult<InvoiceDetailDto>> CreateAsync(CreateInvoiceDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            var response = await client.PostAsJsonAsync("api/invoices", request, cancellationToken);
            // The status check runs before the created invoice is deserialized from the response
            // body.
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<InvoiceDetailDto>(cancellationToken);
        }, "Invoice creation");

    public Task<ApiResult<InvoiceDetailDto>> CollectPaymentAsync(int invoiceId, CollectInvoicePaymentDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // The invoice id goes in the path and the payment details in the body. The returned
            // InvoiceDetailDto is read only after the status check.
            var response = await client.PostAsJsonAsync($"api/invoices/{invoiceId}/payments", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<InvoiceDetailDto>(cancellationToken);
        }, "Invoice settlement");

    /// <summary>
    /// Builds the query shared by the sales and profit-loss reports. Period is always included and
    /// escaped, and Uri.EscapeDataString throws if Period is null.
    /// </summary>
    private static string BuildReportQuery(SalesReportRequestDto request)
    {
        var parts = new List<string>
        {
            "period=" + Uri.EscapeDataString(request.Period)
        };

        // Dates are sent in round-trip "O" format without UTC conversion and escaped for their
        // colons.
        if (request.FromDate.HasValue)
            parts.Add("fromDate=" + Uri.EscapeDataString(request.FromDate.Value.ToString("O")));
        if (request.ToDate.HasValue)
            parts.Add("toDate=" + Uri.EscapeDataString(request.ToDate.Value.ToString("O")));
        // A null, zero or negative OutletId is left out entirely. For example, Period "Monthly"
        // with OutletId 0 and no dates gives just period=Monthly.
        if (request.OutletId is > 0)
            parts.Add($"outletId={request.OutletId.Value}");

        return string.Join("&", parts);
    }
}
