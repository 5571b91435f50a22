/*
 * Renders a MudBlazor confirmation dialog by building its render tree directly, in one of two
 * layouts chosen by IsBillingConfirmation: a generic icon, title and message row, or an invoice
 * summary with totals, payment method and balance formatted through CurrencyDisplayService.
 * BuildRenderTree passes BuildContent and BuildActions to MudDialog as its content and action
 * fragments. BuildContent either draws the generic row itself or hands off to BuildBillingSummary.
 * The confirm button closes the cascaded dialog instance with an Ok result carrying true, and the
 * cancel button cancels it, so the caller tells the two outcomes apart by whether the result is
 * canceled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs
{
    public class ConfirmActionDialog : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to the plain elements and raw markup spans below so
        /// stylesheet rules keyed on this attribute reach them; the Mud components themselves are
        /// not given it.
        /// </summary>
        private const string Scope = "b-70wf5ml2ok";
        /// <summary>
        /// SVG path markup for the icon in the billing note; unlike Icon, the caller cannot change
        /// it.
        /// </summary>
        private const string ShieldIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";

        /// <summary>
        /// Confirm and Cancel both act through this instance, so the component has to be rendered
        /// inside a dialog that cascades it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter] public string Title { get; set; } = "Confirm action";
        [Parameter] public string Message { get; set; } = "Are you sure?";
        [Parameter] public string ConfirmText { get; set; } = "Confirm";
        [Parameter] public string CancelText { get; set; } = "Cancel";
        /// <summary>
        /// The default is SVG path markup; the value is drawn in both layouts and, in billing mode
        /// only, repeated as the confirm button's start icon.
        /// </summary>
        [Parameter] public string Icon { get; set; } =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
        /// <summary>
        /// Applied only in the generic layout; the billing hero icon is rendered without a color.
        /// </summary>
        [Parameter] public Color IconColor { get; set; } = Color.Warning;
        [Parameter] public Color ConfirmColor { get; set; } = Color.Primary;
        /// <summary>
        /// When true, the invoice summary replaces the title-and-message row, so Message and
        /// IconColor are ignored, and the confirm button gains Icon as its start icon.
        /// </summary>
        [Parameter] public bool IsBillingConfirmation { get; set; }
        /// <summary>
        /// LineCount through BalanceCaption are read only by BuildBillingSummary and have no effect
        /// in the generic layout.
        /// </summary>
        [Parameter] public int LineCount { get; set; }
        [Parameter] public decimal TotalUnits { get; set; }
        [Parameter] public decimal GrandTotal { get; set; }
        [Parameter] public decimal BalanceAmount { get; set; }
        [Parameter] public string PaymentMethod { get; set; } = string.Empty;
        [Parameter] public string BalanceCaption { get; set; } = "Balance due";

        /// <summary>
        /// Closing with Ok(true) gives the awaiting caller a non-canceled result whose data is
        /// true; Cancel instead yields a canceled result.
        /// </summary>
        private void Confirm() => MudDialog.Close(DialogResult.Ok(true));

        private void Cancel() => MudDialog.Cancel();

        [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed per source position and shared by BuildContent,
        /// BuildBillingSummary and BuildActions, so the renderer's diff can match frames between
        /// renders; actions start at 88, after the 2 to 87 range used by the two content layouts.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
            builder.AddAttribute(88, "DialogActions", (RenderFragment)BuildActions);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            // The billing layout replaces the generic one rather than adding to it; both write
            // into the same DialogContent fragment but use separate sequence ranges, 2 to 63 and
            // 64 to 87.
            if (IsBillingConfirmation)
            {
                BuildBillingSummary(builder);
                return;
            }

            builder.OpenComponent<MudStack>(64);
            builder.AddComponentParameter(65, "Spacing", 2);
            // The outer stack holds a single row: the icon beside a div that carries Title as h6
            // text and Message as secondary body text.
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudStack>(67);
                stack.AddComponentParameter(68, "Row", true);
                stack.AddComponentParameter(69, "AlignItems", AlignItems.Center);
                stack.AddComponentParameter(70, "Spacing", 2);
                stack.AddAttribute(71, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<MudIcon>(72);
                    row.AddComponentParameter(73, "Icon", Icon);
                    row.AddComponentParameter(74, "Color", IconColor);
                    row.CloseComponent();
                    row.AddMarkupContent(75, "\n");
                    row.OpenElement(76, "div");
                    row.AddAttribute(77, Scope);
                    row.OpenComponent<MudText>(78);
                    row.AddComponentParameter(79, "Typo", Typo.h6);
                    row.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddContent(81, Title)));
                    row.CloseComponent();
                    row.AddMarkupContent(82, "\n");
                    row.OpenComponent<MudText>(83);
                    row.AddComponentParameter(84, "Typo", Typo.body2);
                    row.AddComponentParameter(85, "Color", Color.Secondary);
                    row.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, Message)));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildBillingSummary(RenderTreeBuilder builder)
        {
            // Everything in the billing layout sits inside this one section, which the last
            // CloseElement in the method closes; inside it come the hero, total, facts and note
            // blocks, in that order.
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "billing-confirm-shell");
            builder.AddAttribute(4, Scope);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "billing-confirm-hero");
            builder.AddAttribute(7, Scope);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "billing-confirm-icon");
            builder.AddAttribute(10, Scope);
            builder.OpenComponent<MudIcon>(11);
            builder.AddComponentParameter(12, "Icon", Icon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, Scope);
            // Fixed strings go in as raw markup with Scope written into each tag so they still
            // pick up scoped styles, while caller-supplied values such as Title are added with
            // AddContent and so render as escaped text.
            builder.AddMarkupContent(16, $"<span class=\"billing-confirm-eyebrow\" {Scope}>GaldaNo checkout</span>\n");
            builder.OpenElement(17, "h2");
            builder.AddAttribute(18, Scope);
            builder.AddContent(19, Title);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n");
            builder.AddMarkupContent(21, $"<p {Scope}>Review the invoice before completing this sale.</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "billing-confirm-total");
            builder.AddAttribute(25, Scope);
            builder.AddMarkupContent(26, $"<span {Scope}>Invoice total</span>\n");
            builder.OpenElement(27, "strong");
            builder.AddAttribute(28, Scope);
            // Money formatting is left to CurrencyDisplayService; BalanceAmount goes through the
            // same call below.
            builder.AddContent(29, CurrencyDisplay.Format(GrandTotal));
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n");
            builder.OpenElement(31, "small");
            builder.AddAttribute(32, Scope);
            // The counts are rendered as plain text with no format applied, e.g. LineCount 3 and
            // TotalUnits 4.50m give "3 line(s) · 4.50 item(s)", because a decimal keeps its scale
            // when turned into a string.
            builder.AddContent(33, LineCount);
            builder.AddMarkupContent(34, " line(s) · ");
            builder.AddContent(35, TotalUnits);
            builder.AddContent(36, " item(s)");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "billing-confirm-facts");
            builder.AddAttribute(40, Scope);
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, Scope);
            builder.AddMarkupContent(43, $"<span {Scope}>Payment</span>");
            builder.OpenElement(44, "strong");
            builder.AddAttribute(45, Scope);
            // PaymentMethod defaults to empty, which leaves this strong element empty rather than
            // dropping the row.
            builder.AddContent(46, PaymentMethod);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, Scope);
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, Scope);
            // BalanceCaption labels BalanceAmount; a caller can replace the default "Balance due"
            // text while the figure is still formatted the same way.
            builder.AddContent(52, BalanceCaption);
            builder.CloseElement();
            builder.OpenElement(53, "strong");
            builder.AddAttribute(54, Scope);
            builder.AddContent(55, CurrencyDisplay.Format(BalanceAmount));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "billing-confirm-note");
            builder.AddAttribute(59, Scope);
            // The note icon is always ShieldIcon at small size, whatever the Icon parameter holds.
            builder.OpenComponent<MudIcon>(60);
            builder.AddComponentParameter(61, "Icon", ShieldIcon);
            builder.AddComponentParameter(62, "Size", Size.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(63, $"<span {Scope}>Invoice numbering, stock and payment entries will be committed together.</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Cancel is rendered first as a text button, then confirm as a filled button in
        /// ConfirmColor; both CSS classes are set in either layout.
        /// </summary>
        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(89);
            builder.AddComponentParameter(90, "Variant", Variant.Text);
            builder.AddComponentParameter(91, "Class", "billing-confirm-cancel");
            // Creating the callback with this as receiver makes the component re-render after the
            // handler runs.
            builder.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(93, "ChildContent", (RenderFragment)(content => content.AddContent(94, CancelText)));
            builder.CloseComponent();
            builder.AddMarkupContent(95, "\n");
            builder.OpenComponent<MudButton>(96);
            builder.AddComponentParameter(97, "Variant", Variant.Filled);
            builder.AddComponentParameter(98, "Color", ConfirmColor);
            builder.AddComponentParameter(99, "Class", "billing-confirm-submit");
            // Null outside billing mode leaves the confirm button without a start icon.
            builder.AddComponentParameter(100, "StartIcon", IsBillingConfirmation ? Icon : null);
            builder.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(content => content.AddContent(103, ConfirmText)));
            builder.CloseComponent();
        }
    }
}
