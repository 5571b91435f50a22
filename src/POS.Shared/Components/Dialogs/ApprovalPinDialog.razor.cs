/*
 * Shows a MudBlazor dialog that asks for a PIN and hands the typed text back to whoever opened it.
 * The render tree is built by hand: a row with an icon, a title and a message, then a masked text
 * field bound to Pin, then Cancel and Approve buttons. Each keystroke updates Pin and re-renders
 * the component, so the Approve button's disabled state follows the field. Approve closes the
 * dialog with an Ok result carrying the PIN, and Cancel closes it as cancelled. Both need the
 * cascaded dialog instance to be present.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs
{
    public class ApprovalPinDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded from the enclosing MudBlazor dialog host. Approve and Cancel end the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// These defaults apply when the caller passes no value. They appear as the heading, the
        /// subtitle and the field label.
        /// </summary>
        [Parameter] public string ActionName { get; set; } = "Approval Required";
        [Parameter] public string Message { get; set; } = "Enter an authorized manager PIN to continue.";
        [Parameter] public string CodeLabel { get; set; } = "Manager PIN";
        /// <summary>
        /// SVG markup handed unchanged to MudIcon's Icon parameter. A caller can pass different SVG
        /// markup.
        /// </summary>
        [Parameter] public string Icon { get; set; } =
            """
            <path d="M0 0h24v24H0z" fill="none"/><path d="M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z"/>
            """;

        /// <summary>
        /// Starts empty, so the Approve button is disabled when the dialog opens. This class never
        /// compares the PIN with anything.
        /// </summary>
        private string Pin { get; set; } = string.Empty;

        /// <summary>
        /// The result data is the raw PIN string, including any leading or trailing spaces.
        /// </summary>
        private void Approve() => MudDialog.Close(DialogResult.Ok(Pin));

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Enter submits only under the same whitespace rule as the Approve button's Disabled flag.
        /// For example, "   " is ignored instead of being returned.
        /// </summary>
        private void HandleKeyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Enter" && !string.IsNullOrWhiteSpace(Pin))
            {
                Approve();
            }
        }

        /// <summary>
        /// Each element gets a fixed literal sequence number, so Blazor's diffing keeps its
        /// identity across re-renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // DialogContent
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(2);
                content.AddComponentParameter(3, "Spacing", 2);
                content.AddComponentParameter(4, "Class", "approval-pin-dialog");
                content.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudStack>(6);
                    stack.AddComponentParameter(7, "Row", true);
                    stack.AddComponentParameter(8, "AlignItems", AlignItems.Center);
                    stack.AddComponentParameter(9, "Spacing", 2);
                    stack.AddAttribute(10, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<MudIcon>(11);
                        row.AddComponentParameter(12, "Icon", Icon);
                        row.AddComponentParameter(13, "Color", Color.Primary);
                        row.CloseComponent();

                        row.AddMarkupContent(14, "\n                ");
                        // This plain div stacks the title and the message vertically beside the
                        // icon in the row.
                        row.OpenElement(15, "div");
                        // Title
                        row.OpenComponent<MudText>(16);
                        row.AddComponentParameter(17, "Typo", Typo.h6);
                        row.AddAttribute(18, "ChildContent", (RenderFragment)(title =>
                        {
                            title.AddContent(19, ActionName);
                        }));
                        row.CloseComponent();

                        row.AddMarkupContent(20, "\n                    ");
                        // Message
                        row.OpenComponent<MudText>(21);
                        row.AddComponentParameter(22, "Typo", Typo.body2);
                        row.AddComponentParameter(23, "Color", Color.Secondary);
                        row.AddAttribute(24, "ChildContent", (RenderFragment)(sub =>
                        {
                            sub.AddContent(25, Message);
                        }));
                        row.CloseComponent();
                        row.CloseElement();
                    }));
                    stack.CloseComponent();

                    stack.AddMarkupContent(26, "\n            ");
                    // Manager PIN Field
                    stack.OpenComponent<MudTextField<string>>(27);
                    stack.AddComponentParameter(28, "Label", CodeLabel);
                    // The Password input type masks what is typed. MaxLength below limits the
                    // entry to 12 characters.
                    stack.AddComponentParameter(29, "InputType", InputType.Password);
                    stack.AddComponentParameter(30, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(31, "Margin", Margin.Dense);
                    stack.AddComponentParameter(32, "FullWidth", true);
                    stack.AddComponentParameter(33, "MaxLength", 12);
                    // With Immediate set, the value is pushed on each keystroke instead of on
                    // blur. That keeps Pin current when Enter is handled and lets Approve enable
                    // as soon as a non-blank character is typed.
                    stack.AddComponentParameter(51, "Immediate", true);
                    stack.AddComponentParameter(34, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    stack.AddComponentParameter(35, "Value", Pin);
                    // The callback is created with this component as receiver. Assigning Pin
                    // therefore re-renders it, which recomputes the Disabled flag.
                    stack.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Pin = value));
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            
            // DialogActions
            builder.AddAttribute(37, "DialogActions", (RenderFragment)(actions =>
            {
                // Cancel Button
                actions.OpenComponent<MudButton>(38);
                actions.AddComponentParameter(39, "Variant", Variant.Text);
                actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(41, "ChildContent", (RenderFragment)(btnContent =>
                {
                    btnContent.AddContent(42, "Cancel");
                }));
                actions.CloseComponent();

                actions.AddMarkupContent(43, "\n        ");

                // Approve Button
                actions.OpenComponent<MudButton>(44);
                actions.AddComponentParameter(45, "Variant", Variant.Filled);
                actions.AddComponentParameter(46, "Color", Color.Primary);
                // Recomputed on every render. For example, a Pin of "" or " " disables the button
                // and "1234" enables it.
                actions.AddComponentParameter(47, "Disabled", string.IsNullOrWhiteSpace(Pin));
                actions.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Approve));
                actions.AddAttribute(49, "ChildContent", (RenderFragment)(btnContent =>
                {
                    btnContent.AddContent(50, "Approve");
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
