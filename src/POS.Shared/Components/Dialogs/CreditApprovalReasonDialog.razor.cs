/*
 * Shows a MudBlazor dialog that displays a credit amount and customer name and asks the user to
 * type a reason before continuing. The text field writes each change into _reason, the component
 * re-renders, and BuildActions recomputes from that field whether Continue is enabled. Continue
 * closes the dialog with the trimmed reason as its result data, while Cancel cancels it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs
{
    public class CreditApprovalReasonDialog : ComponentBase
    {
        /// <summary>
        /// Valueless attribute added to this component's plain elements and raw markup so scoped
        /// stylesheet rules match them.
        /// </summary>
        private const string Scope = "b-ixm7wtpaxk";

        /// <summary>
        /// Backs both the text field and the Continue button's Disabled flag; it starts empty, so
        /// Continue stays disabled until something other than whitespace is typed.
        /// </summary>
        private string _reason = string.Empty;

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
        [Parameter] public decimal Amount { get; set; }
        [Parameter] public string CustomerName { get; set; } = "Walk-in Customer";

        /// <summary>
        /// Trims before returning, so "  pay later  " comes back as "pay later"; because the button
        /// is disabled for blank input, a reason returned through Continue is non-empty after
        /// trimming.
        /// </summary>
        private void Apply() => MudDialog.Close(DialogResult.Ok(_reason.Trim()));
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Content uses sequence numbers 2 to 25 and actions 27 to 39, so each position keeps the
        /// same number between renders for diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
            builder.AddAttribute(26, "DialogActions", (RenderFragment)BuildActions);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "credit-reason-dialog");
            builder.AddAttribute(4, Scope);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "credit-reason-summary");
            builder.AddAttribute(7, Scope);
            builder.AddMarkupContent(8, $"<span {Scope}>Credit amount</span>\n");
            builder.OpenElement(9, "strong");
            builder.AddAttribute(10, Scope);
            builder.AddContent(11, CurrencyDisplay.Format(Amount));
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n");
            builder.OpenElement(13, "small");
            builder.AddAttribute(14, Scope);
            builder.AddContent(15, CustomerName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");

            // Value and ValueChanged form the two-way binding to _reason; Immediate makes
            // ValueChanged fire as the user types rather than on blur, which keeps Continue's
            // enabled state in step with the text.
            builder.OpenComponent<MudTextField<string>>(17);
            builder.AddComponentParameter(18, "Label", "Credit reason");
            builder.AddComponentParameter(19, "Placeholder", "Example: Regular customer, pay later today");
            builder.AddComponentParameter(20, "Variant", Variant.Outlined);
            builder.AddComponentParameter(21, "Lines", 3);
            builder.AddComponentParameter(22, "AutoFocus", true);
            builder.AddComponentParameter(23, "Immediate", true);
            builder.AddComponentParameter(24, "Value", _reason);
            // Using this as the callback receiver triggers a re-render after each update, which is
            // what re-evaluates the Disabled check in BuildActions.
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _reason = value));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(27);
            builder.AddComponentParameter(28, "Variant", Variant.Text);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, "Cancel")));
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\n");
            builder.OpenComponent<MudButton>(33);
            builder.AddComponentParameter(34, "Variant", Variant.Filled);
            builder.AddComponentParameter(35, "Color", Color.Primary);
            // Whitespace-only input counts as empty here, which matches the trim in Apply.
            builder.AddComponentParameter(36, "Disabled", string.IsNullOrWhiteSpace(_reason));
            builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddContent(39, "Continue")));
            builder.CloseComponent();
        }
    }
}
