/*
 * Shows each dialog through MudBlazor's dialog service inside a bunit context, clicks and types
 * through its markup, then checks what the dialog closes with. The helpers share one lazily
 * rendered dialog provider. ShowAsync opens a dialog and hands back its still-pending result task,
 * and DataOf awaits that task for at most ten seconds and takes its Data. Find, ClickAsync,
 * TypeAsync and EnterAsync locate elements in the provider's markup by selector and optional
 * trimmed text. Tests that need the API sign in first, and those that copy, export or print check
 * the JS interop calls the dialog made.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace POS.Tests.Dialogs;

/// <summary>
/// The dialogs that the billing, shift, purchase and outlet pages open through IDialogService.
/// Events are awaited so that each step sees the render of the one before.
/// </summary>
public class CallerDialogTests : PosPageTest
{
    /// <summary>
    /// Null until Provider first reads it. The open-shift staff test assigns it itself, so that the
    /// popover provider it rendered is the one it keeps a handle to.
    /// </summary>
    private IRenderedComponent<MudDialogProvider>? _provider;

    /// <summary>
    /// The ??= renders the popover, snackbar and dialog providers once per test instance and reuses
    /// them. A second render would add a second set of providers.
    /// </summary>
    private IRenderedComponent<MudDialogProvider> Provider => _provider ??= RenderProviders();

    /// <summary>
    /// Runs on the provider's dispatcher because showing a dialog changes the provider's render
    /// state. The outer await only waits for the dialog to be shown; the returned inner task
    /// completes when the dialog closes, so the test can act on the dialog first.
    /// </summary>
    private async Task<Task<DialogResult?>> ShowAsync<T>(DialogParameters<T> parameters) where T : IComponent
        => (await Provider.InvokeAsync(() => Service<IDialogService>().ShowAsync<T>("Dialog", parameters))).Result;

    /// <summary>
    /// WaitAsync makes a dialog that never closes fail the test with a timeout instead of hanging
    /// it. The ! assumes the dialog closed with a result.
    /// </summary>
    private static async Task<object?> DataOf(Task<DialogResult?> result) => (await result.WaitAsync(TimeSpan.FromSeconds(10)))!.Data;

    /// <summary>
    /// Returns the first match whose trimmed text equals text exactly, or the first match of any
    /// text when text is null. First throws when nothing matches.
    /// </summary>
    private IElement Find(string selector, string? text = null)
        => Provider.FindAll(selector).First(e => text is null || e.TextContent.Trim() == text);

    /// <summary>
    /// Awaiting the handler lets the next step see the render that the click caused.
    /// </summary>
    private Task ClickAsync(string text, string selector = "button") => Find(selector, text).ClickAsync(new MouseEventArgs());

    /// <summary>
    /// Raises the input event, not change, so fields bound on input see the value.
    /// </summary>
    private Task TypeAsync(string selector, string value) => Find(selector).InputAsync(new ChangeEventArgs { Value = value });

    private Task EnterAsync(string selector) => Find(selector).KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });

    /// <summary>
    /// The dialog has to submit on Enter in the password box with no button click, and its data is
    /// the typed string.
    /// </summary>
    [Fact]
    public async Task Approval_pin_comes_back_when_enter_is_pressed()
    {
        var result = await ShowAsync(new DialogParameters<ApprovalPinDialog> { { d => d.ActionName, "Void bill" } });

        await TypeAsync("input[type=password]", "4321");
        await EnterAsync("input[type=password]");

        Assert.Equal("4321", await DataOf(result));
    }

    [Fact]
    public async Task Bill_options_return_the_toggles_and_the_chosen_action()
    {
        var result = await ShowAsync(new DialogParameters<BillOptionsDialog>
        {
            { d => d.HasItems, true }, { d => d.ParkedCount, 2 }, { d => d.CanUseOffers, true }
        });

        // Rows are matched with Contains because a row's text holds more than its label. Each
        // click flips one toggle before Hold closes the dialog.
        await Provider.FindAll("button.bill-option-row").First(b => b.TextContent.Contains("Print later")).ClickAsync(new MouseEventArgs());
        await Provider.FindAll("button.bill-option-row").First(b => b.TextContent.Contains("Quick bill")).ClickAsync(new MouseEventArgs());
        await ClickAsync("Hold");

        Assert.Equal(new BillOptionsDialog.BillOptionsResult(false, true, false, BillOptionsDialog.BillOptionAction.Hold), await DataOf(result));
    }

    [Fact]
    public async Task Credit_reason_comes_back_trimmed_and_an_empty_one_is_refused()
    {
        var result = await ShowAsync(new DialogParameters<CreditApprovalReasonDialog> { { d => d.Amount, 850m } });

        // Whitespace alone must leave Continue disabled, which is checked before a real reason is
        // typed.
        await TypeAsync("textarea", "   ");
        Assert.True(Find("button", "Continue").HasAttribute("disabled"));
        await TypeAsync("textarea", "  Regular customer, pays Friday ");
        await ClickAsync("Continue");

        // Leading and trailing spaces are stripped, while inner spaces and the comma stay.
        Assert.Equal("Regular customer, pays Friday", await DataOf(result));
    }

    [Fact]
    public async Task Credit_otp_of_six_digits_comes_back_and_a_short_one_is_refused()
    {
        var result = await ShowAsync(new DialogParameters<CreditOtpApprovalDialog>
        {
            { d => d.Request, new ApprovalOtpRequestDto { Amount = 1200m, CustomerName = "Asha", ApproverRoleName = "Owner" } }
        });

        // Five digits must keep Verify OTP disabled. Six enable it.
        await TypeAsync("input", "48213");
        Assert.True(Find("button", "Verify OTP").HasAttribute("disabled"));
        await TypeAsync("input", "482137");
        await ClickAsync("Verify OTP");

        Assert.Equal("482137", await DataOf(result));
    }

    [Theory]
    [InlineData(false, "Collect")]
    [InlineData(true, "Settle Refund")]
    public async Task Invoice_settlement_returns_the_payment(bool isRefund, string action)
    {
        await SignInAsync();
        var result = await ShowAsync(new DialogParameters<InvoiceSettlementDialog>
        {
            { d => d.OutstandingAmount, 500m }, { d => d.IsRefund, isRefund }, { d => d.InvoiceNumber, "INV-0007" }
        });
        // The amount field is filled with the outstanding 500 only after the dialog loads, so the
        // check is retried until it holds or the wait times out.
        Provider.WaitForAssertion(() => Assert.Equal("500", Find(".settlement-fields input").GetAttribute("value")));

        await ClickAsync("Upi", "button.settlement-method");
        await TypeAsync(".settlement-fields input", "320");
        // [^1] is the last settlement input. Its value is padded with spaces to show that the
        // reference comes back trimmed as "UTR-5521".
        await Provider.FindAll(".settlement-fields input")[^1].InputAsync(new ChangeEventArgs { Value = " UTR-5521 " });
        // The confirm button reads Collect for a payment and Settle Refund for a refund.
        await ClickAsync(action);

        var payment = Assert.IsType<CollectInvoicePaymentDto>(await DataOf(result));
        Assert.Equal((320m, PaymentMethod.Upi, "UTR-5521"), (payment.Amount, payment.Method, payment.ReferenceNumber));
    }

    [Fact]
    public async Task Invoice_settlement_refuses_an_amount_above_the_outstanding_amount()
    {
        await SignInAsync();
        var result = await ShowAsync(new DialogParameters<InvoiceSettlementDialog> { { d => d.OutstandingAmount, 500m } });
        Provider.WaitForAssertion(() => Assert.Equal("500", Find(".settlement-fields input").GetAttribute("value")));

        // 900 exceeds the outstanding 500. The dialog still closes on Collect, and the returned
        // amount is expected to be 500.
        await TypeAsync(".settlement-fields input", "900");
        await ClickAsync("Collect");

        Assert.Equal(500m, Assert.IsType<CollectInvoicePaymentDto>(await DataOf(result)).Amount);
    }

    [Fact]
    public async Task Open_shift_opens_on_enter_with_the_amount_typed()
    {
        // The typed 2500 replaces the suggested 1000. Enter alone submits, giving empty notes and
        // a null staff id.
        var result = await ShowAsync(new DialogParameters<OpenShiftDialog> { { d => d.SuggestedOpeningCash, 1000m } });

        await TypeAsync("input", "2500");
        await EnterAsync("input");

        Assert.Equal(new OpenShiftDialog.OpenShiftDialogResult(2500m, string.Empty, null), await DataOf(result));
    }

    [Fact]
    public async Task Open_shift_returns_the_counted_cash_notes_and_staff_member()
    {
        // The popover provider is rendered here and its handle kept, so that the staff list can be
        // waited on below. Setting _provider first stops Provider from rendering a second set.
        var popovers = Render<MudPopoverProvider>();
        _provider = Render<MudDialogProvider>();
        var result = await ShowAsync(new DialogParameters<OpenShiftDialog>
        {
            { d => d.OutletId, 1 }, { d => d.CanOpenForStaff, true }, { d => d.CurrentUserDisplayName, "Owner" },
            { d => d.StaffUsers, [new StaffUserDto { Id = 7, FullName = "Ravi Kumar", RoleName = "Cashier", IsActive = true, OutletIds = [1] }] }
        });

        Find("button", "Count Denominations").Click();
        // Worked total: ₹500 at count 3, plus ₹100 added at its default count of 1, gives 1500 +
        // 100 = 1600. Use Total then copies 1600 into the opening cash.
        await ClickAsync("₹500.00", ".denom-picker-v2 button");
        await Provider.FindAll(".denom-entry-v2 input")[^1].ChangeAsync(new ChangeEventArgs { Value = "3" });
        await ClickAsync("Add Row");
        await ClickAsync("₹100.00", ".denom-picker-v2 button");
        await ClickAsync("Add Row");
        await ClickAsync("Use Total");
        Assert.Contains("1600.00", Find(".open-shift-summary-v2").TextContent);

        // Typing "Ravi" filters the staff list. The list opens in the popover provider, so it is
        // waited for there, not in the dialog provider.
        await TypeAsync(".open-for input", "Ravi");
        await popovers.WaitForElement(".mud-list-item").ClickAsync(new MouseEventArgs());
        await Find("textarea").ChangeAsync(new ChangeEventArgs { Value = "Float from safe" });
        await ClickAsync("Open Shift");

        // The notes join the typed text, a newline and the denomination breakdown. 7 is Ravi
        // Kumar's staff id.
        Assert.Equal(new OpenShiftDialog.OpenShiftDialogResult(1600m,
                $"Float from safe{Environment.NewLine}Opening denominations: ₹500.00 x 3 = 1500.00, ₹100.00 x 1 = 100.00", 7),
            await DataOf(result));
    }

    [Fact]
    public async Task Outlet_qr_shows_the_menu_link_with_the_table_title_and_copies_it()
    {
        // The query value T%2012 decodes to "T 12", which the title is expected to show.
        const string menuUrl = "http://localhost:5305/menu/1?table=T%2012";
        await ShowAsync(new DialogParameters<OutletQrCodeDialog> { { d => d.MenuUrl, menuUrl } });

        Assert.Equal("Table T 12 QR", Find(".outlet-qr-head strong").TextContent);
        var qr = Find(".outlet-qr-preview img").GetAttribute("src")!;
        // The image source is a base64 SVG data URI. The prefix is cut off, the rest is decoded,
        // and the text must begin with SVG markup.
        Assert.StartsWith("<svg", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(qr["data:image/svg+xml;base64,".Length..])));
        await ClickAsync("Copy Link");

        // JS interop is in loose mode, so copyText needs no setup. VerifyInvoke fails unless the
        // call was made, and the URL must be its first argument.
        Assert.Equal(menuUrl, JSInterop.VerifyInvoke("posPrint.copyText").Arguments[0]);
    }

    [Fact]
    public async Task Purchase_order_exports_csv_and_prints_in_the_browser_when_the_api_asks()
    {
        await SignInAsync();
        // Makes the browser print report success. Calls left unset still return defaults in loose
        // mode.
        JSInterop.Setup<bool>("posPrint.printHtml", _ => true).SetResult(true);
        await ShowAsync(new DialogParameters<PurchaseOrderDetailDialog>
        {
            { d => d.PurchaseOrder, new PurchaseOrderDto
            {
                PurchaseOrderNumber = "PO/0042", OrderDate = new DateTime(2025, 3, 4), OutletId = 1, OutletName = "Main Outlet",
                SupplierName = "Fresh Farms", Status = "Open", ItemCount = 1, SuggestedQuantity = 12, EstimatedTotal = 540m,
                Notes = "Deliver before 9 <am>",
                Lines = [new PurchaseOrderLineDto { DisplayName = "Paneer 1kg", CategoryName = "Dairy", SuggestedQuantity = 12, UnitCost = 45m, LineTotal = 540m }]
            } }
        });
        Assert.Contains("Paneer 1kg", Find(".po-lines-v2").TextContent);

        await ClickAsync("Export CSV");
        var csv = JSInterop.VerifyInvoke("posPrint.downloadText").Arguments;
        // The CSV file name turns the slash in PO/0042 into a hyphen, while the print title below
        // keeps it.
        Assert.Equal("PO-0042-purchase-order.csv", csv[0]);
        // A line row is the quoted name, the quoted category and an empty quoted field, then the
        // quantity, and the cost and total with two decimals.
        Assert.Contains("\"Paneer 1kg\",\"Dairy\",\"\",12,45.00,540.00", (string)csv[1]!);

        await ClickAsync("Print PO");
        var printed = JSInterop.VerifyInvoke("posPrint.printHtml").Arguments;
        Assert.Equal("Purchase Order PO/0042", printed[0]);
        // The notes contain "<am>", so the printed HTML only passes if that text is escaped.
        AssertWellFormed((string)printed[1]!);
        // A snackbar saying that no print bridge is online for the outlet is expected beside the
        // browser print. It is read from the service, not from rendered markup.
        Assert.Contains(Service<ISnackbar>().ShownSnackbars, s => s.Message.StartsWith("No print bridge is online for Main Outlet"));
    }

    [Fact]
    public async Task Purchase_return_exports_csv_and_prints_well_formed_html_in_the_browser_when_the_api_asks()
    {
        await SignInAsync();
        JSInterop.Setup<bool>("posPrint.printHtml", _ => true).SetResult(true);
        await ShowAsync(new DialogParameters<PurchaseReturnDetailDialog>
        {
            { d => d.PurchaseReturn, new PurchaseReturnDto
            {
                ReturnNumber = "PR-0003", ReturnDate = new DateTime(2025, 3, 6, 10, 30, 0), GrnNumber = "GRN-0011",
                OutletName = "Main Outlet", SupplierName = "Fresh Farms", Reason = "Damaged", ItemCount = 1, TotalAmount = 90m,
                Lines = [new PurchaseReturnLineDto { ProductName = "Paneer", VariantName = "1kg", QuantityReturned = 2, UnitCost = 45m, LineTotal = 90m }]
            } }
        });
        // A line's display name is the product and variant names joined by " - ".
        Assert.Contains("Paneer - 1kg", Find(".return-lines-v2").TextContent);

        await ClickAsync("Export CSV");
        // EndsWith checks that the item line is the last line of the CSV text.
        Assert.EndsWith("\"Paneer - 1kg\",2,45.00,90.00", (string)JSInterop.VerifyInvoke("posPrint.downloadText").Arguments[1]!);

        await ClickAsync("Print Return");
        var printed = JSInterop.VerifyInvoke("posPrint.printHtml").Arguments;
        Assert.Equal("Purchase Return PR-0003", printed[0]);
        AssertWellFormed((string)printed[1]!);
    }

    /// <summary>
    /// Wraps the fragment in a full document and parses it with AngleSharp's strict mode, which
    /// throws on a parse error. The thrown exception is the failure, so no assertion follows.
    /// </summary>
    private static void AssertWellFormed(string html)
        => new HtmlParser(new HtmlParserOptions { IsStrictMode = true })
            .ParseDocument($"<!DOCTYPE html><html><head><title>Print</title></head><body>{html}</body></html>");
}
