/*
 * Renders a MudBlazor dialog that asks for a six-digit approval code before a credit amount goes
 * ahead. The header and route sections show the amount (formatted by CurrencyDisplay), the
 * customer, the approver role and the recipient summary, all taken from Request. Each keystroke in
 * the text field is stored in _otpCode and triggers a re-render. That re-render recomputes
 * CanVerify, which is what enables or disables the Verify button. Verify closes the dialog with
 * only the digits of the entry as its result data, and Cancel closes it as cancelled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class CreditOtpApprovalDialog : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to most elements and to the inline markup spans, so that CSS rules
    /// keyed on this attribute name match them.
    /// </summary>
    private const string CssScope = "b-hl3pgkfewm";

    private const string HeadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M22,8.98V18c0,1.1-0.9,2-2,2H4c-1.1,0-2-0.9-2-2V6c0-1.1,0.9-2,2-2h10.1C14.04,4.32,14,4.66,14,5 c0,1.48,0.65,2.79,1.67,3.71L12,11L4,6v2l8,5l5.3-3.32C17.84,9.88,18.4,10,19,10C20.13,10,21.16,9.61,22,8.98z M16,5 c0,1.66,1.34,3,3,3s3-1.34,3-3s-1.34-3-3-3S16,3.34,16,5z\"/></g>";

    private const string NoteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";

    /// <summary>
    /// Cascaded in by the MudBlazor dialog that hosts this component; Verify and Cancel close the
    /// dialog through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Defaults to an empty instance, so rendering does not dereference null when the caller
    /// supplies no Request.
    /// </summary>
    [Parameter] public ApprovalOtpRequestDto Request { get; set; } = new();
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    /// <summary>
    /// Holds the raw text as typed, which can include non-digits; it is filtered only when checked
    /// or returned.
    /// </summary>
    private string _otpCode = string.Empty;
    /// <summary>
    /// Counts digits only, so "123456" enables Verify, while "12-456" yields five digits and keeps
    /// the button disabled.
    /// </summary>
    private bool CanVerify => DigitsOnly(_otpCode).Length == 6;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// The sequence numbers are fixed literals per frame, so the renderer can diff each render
    /// against the previous one.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "credit-otp-dialog");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "credit-otp-head");
        builder.AddAttribute(5, CssScope);
        builder.OpenComponent<MudIcon>(6);
        builder.AddComponentParameter(7, "Icon", HeadIcon);
        builder.CloseComponent();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, $"<span {CssScope}>OTP approval</span>\n");
        builder.OpenElement(11, "strong");
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, CurrencyDisplay.Format(Request.Amount));
        builder.CloseElement();
        builder.OpenElement(14, "small");
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, Request.CustomerName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "credit-otp-route");
        builder.AddAttribute(19, CssScope);
        builder.AddMarkupContent(20, $"<span {CssScope}>Sent to</span>\n");
        builder.OpenElement(21, "strong");
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, Request.ApproverRoleName);
        builder.CloseElement();
        builder.OpenElement(24, "small");
        builder.AddAttribute(25, CssScope);
        builder.AddContent(26, Request.RecipientSummary);
        builder.CloseElement();
        builder.CloseElement();

        // The test-code block appears only when Request.OtpCode has non-blank text. Sequences
        // 27–33 stay reserved for it either way, so the later frames keep their numbers.
        if (!string.IsNullOrWhiteSpace(Request.OtpCode))
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "credit-otp-test");
            builder.AddAttribute(29, CssScope);
            builder.AddMarkupContent(30, $"<span {CssScope}>Temporary test OTP</span>\n");
            builder.OpenElement(31, "strong");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, Request.OtpCode);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<MudTextField<string>>(34);
        builder.AddComponentParameter(35, "Label", "Approval OTP");
        builder.AddComponentParameter(36, "Placeholder", "6 digit OTP");
        builder.AddComponentParameter(37, "Variant", Variant.Outlined);
        builder.AddComponentParameter(38, "Margin", Margin.Dense);
        builder.AddComponentParameter(39, "MaxLength", 6);
        builder.AddComponentParameter(40, "AutoFocus", true);
        // Immediate raises ValueChanged on every keystroke instead of on blur, so the Verify
        // button's state follows the text while the user types.
        builder.AddComponentParameter(41, "Immediate", true);
        builder.AddComponentParameter(42, "Value", _otpCode);
        // An EventCallback created with this as receiver re-renders this component after the
        // assignment. That re-render re-evaluates the Disabled parameter below.
        builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _otpCode = value; }));
        builder.CloseComponent();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "credit-otp-note");
        builder.AddAttribute(46, CssScope);
        builder.OpenComponent<MudIcon>(47);
        builder.AddComponentParameter(48, "Icon", NoteIcon);
        builder.AddComponentParameter(49, "Size", Size.Small);
        builder.CloseComponent();
        builder.AddMarkupContent(50, $"\n<span {CssScope}>The configured owner/manager can view and share this OTP from Owner Admin > Approval Rules.</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        // Computed at render time from the current _otpCode; it depends on the re-render triggered
        // by ValueChanged.
        builder.AddComponentParameter(7, "Disabled", !CanVerify);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Verify));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Verify OTP")));
        builder.CloseComponent();
    }

    private void Verify()
    {
        // Returns the digits-only form, so any stray characters in the field never reach the
        // caller.
        MudDialog.Close(DialogResult.Ok(DigitsOnly(_otpCode)));
    }

    private void Cancel()
    {
        // Closes the dialog with a cancelled result and no data.
        MudDialog.Cancel();
    }

    private static string DigitsOnly(string? value)
    {
        // A null value becomes empty, giving zero digits. char.IsDigit also accepts Unicode
        // decimal digits from other scripts, so those count towards the six and are kept in the
        // result.
        return new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
    }
}
