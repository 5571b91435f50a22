using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Reports;

public class TaxReportsPageTests : ReportsPageTest
{
    private const string Kpis = ".tax-kpi-grid > div";

    [Fact]
    public async Task Summary_filing_and_registers_come_from_the_invoices_and_completed_grns_of_the_range()
    {
        await SellAsync();
        await CompleteGrnAsync("Fresh Dairy", "29AABCF1111K1Z2", "FD-101", Paneer, 10, 120);
        var cut = RenderLoaded();

        Assert.Equal("Taxable Sales ₹1,000.00 2 invoice(s) | Output GST ₹102.00 from POS billing | Credit Notes ₹18.00 1 return(s)"
                     + " | Taxable Purchases ₹1,200.00 1 completed GRN(s) | Input GST ₹60.00 from supplier invoices | Net GST ₹24.00 payable", TextOf(cut, Kpis));
        Assert.Equal("CGST 2.5% ₹15.00 ₹30.00 ₹-15.00 | CGST 9% ₹27.00 ₹0.00 ₹27.00 | SGST 2.5% ₹15.00 ₹30.00 ₹-15.00 | SGST 9% ₹27.00 ₹0.00 ₹27.00",
            TextOf(cut, ".tax-ledger > div:not(.tax-ledger-head)"));

        await ClickAsync(cut, ".tax-workspace-tabs button", "Filing");
        Assert.Equal("B2B 1 ₹700.00 | B2C Large 0 ₹0.00 | B2C Small 1 ₹300.00 | Credit notes 1 ₹18.00 | Nil / Exempt 0 ₹0.00", TextOf(cut, ".tax-return-tabs article:first-child .tax-mini-grid > div"));
        Assert.Equal("Fresh Dairy 29AABCF1111K1Z2 FD-101 ₹1,200.00 ₹60.00", TextOf(cut, ".tax-return-tabs article:nth-child(2) tbody tr"));
        Assert.Equal("Outward taxable ₹1,000.00 ₹102.00 GST | Less returns ₹100.00 ₹18.00 GST | Eligible ITC ₹1,200.00 ₹60.00 GST | Net GST ₹24.00 payable",
            TextOf(cut, ".tax-3b-grid > div"));

        await ClickAsync(cut, ".tax-workspace-tabs button", "Registers");
        Assert.Equal("2106 3 ₹600.00 ₹30.00 | 2202 3 ₹300.00 ₹54.00", TextOf(cut, ".tax-register-grid article:first-child tbody tr"));
        Assert.Contains("INV-000003", TextOf(cut, ".tax-register-grid article:nth-child(3) tbody tr"));
        Assert.Contains("INV-000001 29AAACA1234A1Z5 ₹100.00 ₹18.00 ₹118.00", TextOf(cut, ".tax-register-grid article:nth-child(3) tbody tr"));

        var pickers = cut.FindComponents<MudDatePicker>();
        await cut.InvokeAsync(() => pickers[0].Instance.DateChanged.InvokeAsync(DateTime.Today.AddDays(-1)));
        await cut.InvokeAsync(() => pickers[1].Instance.DateChanged.InvokeAsync(DateTime.Today.AddDays(-1)));
        await ClickAsync(cut, ".tax-action-buttons button", "Apply");
        Assert.StartsWith("Taxable Sales ₹0.00 0 invoice(s) | Output GST ₹0.00", TextOf(cut, Kpis));
        Assert.Contains("Taxable Purchases ₹0.00 0 completed GRN(s)", TextOf(cut, Kpis));
    }

    [Fact]
    public async Task A_tax_inclusive_bill_counts_its_taxable_value_net_of_its_gst()
    {
        await SellAsync();
        var bill = await Service<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
        {
            OutletId = OutletId, Payments = [new CreateInvoicePaymentDto { Amount = 328, Method = PaymentMethod.Cash }],
            Items = [new() { ProductId = Paneer.Id, Quantity = 1, UnitPrice = 210 }, new() { ProductId = Coffee.Id, Quantity = 1, UnitPrice = 118 }]
        });
        Assert.Equal(328, bill.Data!.GrandTotal);
        RenderProviders();
        var cut = Render<TaxReportsPage>();

        cut.WaitForAssertion(() => Assert.StartsWith("Taxable Sales ₹1,300.00 3 invoice(s) | Output GST ₹130.00", TextOf(cut, Kpis)));
    }

    [Fact]
    public async Task Gstr2b_import_matches_a_grn_flags_a_tax_difference_and_a_missing_invoice_and_reads_item_tax_and_credit_notes()
    {
        await SellAsync();
        await CompleteGrnAsync("Fresh Dairy", "29AABCF1111K1Z2", "FD-101", Paneer, 10, 120);
        await CompleteGrnAsync("Bean Co", "29AAECB2222L1Z9", "BC/7", Coffee, 5, 40);
        var cut = RenderLoaded();
        await ClickAsync(cut, ".tax-workspace-tabs button", "Reconcile");

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("""
            {"data":{"gstin":"29ABCDE1234F1Z5","docdata":{"b2b":[
              {"ctin":"29AABCF1111K1Z2","trdnm":"Fresh Dairy","inv":[{"inum":"FD-101","val":1260,"txval":1200,"camt":30,"samt":30}]},
              {"ctin":"29AAECB2222L1Z9","trdnm":"Bean Co","inv":[{"inum":"BC-7","val":240,"txval":200,"camt":20,"samt":20}]},
              {"ctin":"29AAFCG3333M1Z1","trdnm":"Green Grocers","inv":[{"inum":"GG-55","val":525,"txval":500,"camt":12.5,"samt":12.5}]}]}}}
            """, "gstr2b.json"));

        cut.WaitForAssertion(() => Assert.Equal("Portal docs 3 ₹125.00 ITC | Matched 1 invoice + GST close | Difference 1 amount mismatch | Missing 1 not found in GRN",
            TextOf(cut, ".tax-compliance-workspace article:first-child .tax-readiness-grid > div")));
        Assert.Equal("Green Grocers 29AAFCG3333M1Z1 GG-55 ₹25.00 ₹0.00 Missing | Bean Co 29AAECB2222L1Z9 BC-7 ₹40.00 ₹36.00 Difference"
                     + " | Fresh Dairy 29AABCF1111K1Z2 FD-101 ₹60.00 ₹60.00 Matched", TextOf(cut, ".tax-compliance-workspace article:first-child tbody tr"));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("""
            {"b2b":[{"ctin":"29AABCF1111K1Z2","trdnm":"Fresh Dairy","inv":[
              {"inum":"FD-101","idt":"05-12-2026","val":1260,"itms":[{"num":1,"itm_det":{"txval":1000,"camt":25,"samt":25}},{"num":2,"itm_det":{"txval":200,"camt":5,"samt":5}}]},
              {"inum":"FD-102","idt":"06-12-2026","val":210,"txval":200,"camt":5,"samt":5,"items":[{"num":1,"txval":200,"camt":5,"samt":5}]}]}],
             "cdn":[{"ctin":"29AABCF1111K1Z2","trdnm":"Fresh Dairy","nt":[
              {"ntty":"C","nt_num":"FD-CN1","nt_dt":"07-12-2026","val":42,"itms":[{"num":1,"itm_det":{"txval":40,"camt":1,"samt":1}}]}]}]}
            """, "gstr2a.json"));

        cut.WaitForAssertion(() => Assert.Equal("Portal docs 3 ₹68.00 ITC | Matched 1 invoice + GST close | Difference 0 amount mismatch | Missing 2 not found in GRN",
            TextOf(cut, ".tax-compliance-workspace article:first-child .tax-readiness-grid > div")));
        Assert.Equal("Fresh Dairy 29AABCF1111K1Z2 FD-102 ₹10.00 ₹0.00 Missing | Fresh Dairy 29AABCF1111K1Z2 FD-CN1 ₹-2.00 ₹0.00 Missing"
                     + " | Fresh Dairy 29AABCF1111K1Z2 FD-101 ₹60.00 ₹60.00 Matched", TextOf(cut, ".tax-compliance-workspace article:first-child tbody tr"));
    }

    [Fact]
    public async Task Every_invoice_of_the_period_counts_even_past_two_hundred()
    {
        await SellAsync();
        for (var i = 0; i < 198; i++)
        {
            await Service<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
            {
                OutletId = OutletId, Tax = 5, Payments = [new CreateInvoicePaymentDto { Amount = 105, Method = PaymentMethod.Cash }],
                Items = [new() { ProductId = Paneer.Id, Quantity = 1, UnitPrice = 100 }]
            });
        }
        RenderProviders();
        var cut = Render<TaxReportsPage>();

        cut.WaitForAssertion(() => Assert.StartsWith("Taxable Sales ₹20,800.00 200 invoice(s) | Output GST ₹1,092.00", TextOf(cut, Kpis)), TimeSpan.FromSeconds(60));
    }

    [Fact]
    public async Task Gstr1_json_pdf_and_excel_exports_carry_the_period()
    {
        await SellAsync();
        await CompleteGrnAsync("Fresh Dairy", "29AABCF1111K1Z2", "FD-101", Paneer, 10, 120);
        JSInterop.Setup<bool>("posPrint.printHtml", _ => true).SetResult(true);
        var cut = RenderLoaded();

        await ClickAsync(cut, ".tax-action-buttons button", "GSTR-1 JSON");
        await ClickAsync(cut, ".tax-action-buttons button", "PDF");
        await ClickAsync(cut, ".tax-action-buttons button", "Excel");

        var downloads = JSInterop.Invocations["posPrint.downloadText"].Select(i => i.Arguments).ToList();
        using var gstr1 = JsonDocument.Parse((string)downloads[0][1]!);
        Assert.Equal("29ABCDE1234F1Z5", gstr1.RootElement.GetProperty("gstin").GetString());
        Assert.Equal("INV-000001 700 74", Documents(gstr1, "b2b"));
        Assert.Equal("INV-000002 300 28", Documents(gstr1, "b2cs"));
        Assert.Equal("INV-000003 100 18", Documents(gstr1, "cdnr"));
        var html = (string)JSInterop.Invocations["posPrint.printHtml"].Single().Arguments[1]!;
        Assert.Contains("<td>FD-101</td>", html);
        Assert.EndsWith(".xls", (string)downloads[1][0]!);
        Assert.Contains("<td>Net GST payable / credit</td><td>₹-300.00</td><td>₹24.00</td>", (string)downloads[1][1]!);
    }

    [Fact]
    public async Task A_tenant_that_is_not_gst_registered_sees_gst_disabled()
    {
        await SignInAsync("platform", "Platform@123");
        var admin = Service<OwnerAdminApiClient>();
        var client = (await admin.GetClientsAsync()).Data!.Single(c => c.Code == "DEMO");
        var saved = await admin.SaveClientAsync(new ClientTenantUpsertDto
        {
            Id = client.Id, Code = client.Code, Name = client.Name, State = client.State, City = client.City, LegalName = client.LegalName,
            BusinessProfileCode = client.BusinessProfileCode, IsActive = true, IsGstRegistered = false
        });
        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        await SignInAsync();

        var cut = Render<TaxReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("GST is disabled for this client", cut.Find(".tax-disabled-card").TextContent));
        Assert.Empty(cut.FindAll(Kpis));
    }

    [Fact]
    public async Task A_role_without_gst_report_permission_sees_the_restricted_state()
    {
        await SellAsync();
        await SignInStaffAsync("Cashier", "pos.open");
        var cut = Render<TaxReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("GST reports are restricted", cut.Find(".tax-disabled-card").TextContent));
        Assert.All(cut.FindAll(".tax-action-buttons button").SkipLast(1), button => Assert.True(button.HasAttribute("disabled")));
    }

    [Fact]
    public async Task A_role_that_views_gst_reports_only_gets_no_purchase_itc_reconcile_or_export()
    {
        await SellAsync();
        await CompleteGrnAsync("Fresh Dairy", "29AABCF1111K1Z2", "FD-101", Paneer, 10, 120);
        await SignInStaffAsync("Accounts viewer", "reports.tax.view");
        var cut = RenderLoaded();

        Assert.Contains("Taxable Purchases ₹0.00 0 completed GRN(s)", TextOf(cut, Kpis));
        Assert.True(cut.FindAll(".tax-workspace-tabs button").Single(b => b.TextContent.Contains("Reconcile")).HasAttribute("disabled"));
        Assert.True(cut.FindAll(".tax-action-buttons button").Single(b => b.TextContent.Contains("GSTR-1 JSON")).HasAttribute("disabled"));
    }

    private IRenderedComponent<TaxReportsPage> RenderLoaded()
    {
        RenderProviders();
        var cut = Render<TaxReportsPage>();
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("2 invoice(s)", TextOf(cut, Kpis));
            Assert.Empty(cut.FindComponents<ReportLoader>());
        });
        return cut;
    }

    private static string Documents(JsonDocument gstr1, string bucket)
        => string.Join(" | ", gstr1.RootElement.GetProperty(bucket).EnumerateArray()
            .Select(row => $"{row.GetProperty("documentNumber").GetString()} {row.GetProperty("taxable").GetDecimal():0.##} {row.GetProperty("tax").GetDecimal():0.##}"));
}
