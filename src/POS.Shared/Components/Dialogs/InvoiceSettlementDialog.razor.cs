/*
 * Renders a MudBlazor dialog for settling an invoice balance, either collecting a payment or
 * paying out a refund. The render tree is built directly with a RenderTreeBuilder instead of Razor
 * markup. On initialization it loads the currency display settings and prefills the amount with
 * the whole outstanding balance. The user picks one of three methods, edits the amount and an
 * optional reference, and each change writes a private field; the next render recomputes the
 * remaining balance and whether the confirm button is enabled. Confirming closes the dialog with a
 * CollectInvoicePaymentDto as its OK result, and cancelling closes it with a cancel result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class InvoiceSettlementDialog : ComponentBase
{
    /// <summary>
    /// Sets which method buttons appear and in what order; the three entries fill the three-column
    /// grid declared for .settlement-methods in StyleMarkup.
    /// </summary>
    private static readonly PaymentMethod[] SettlementMethods =
    [
        PaymentMethod.Cash,
        PaymentMethod.Card,
        PaymentMethod.Upi
    ];

    /// <summary>
    /// SVG markup handed to MudIcon's Icon parameter in the hero block when IsRefund is true;
    /// CollectionIcon is used otherwise.
    /// </summary>
    private const string RefundIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm4 12h-4v3l-5-5 5-5v3h4v4z\"/>";

    private const string CollectionIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 18v1c0 1.1-.9 2-2 2H5c-1.11 0-2-.9-2-2V5c0-1.1.89-2 2-2h14c1.1 0 2 .9 2 2v1h-9c-1.11 0-2 .9-2 2v8c0 1.1.89 2 2 2h9zm-9-2h10V8H12v8zm4-2.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5z\"/>";

    /// <summary>
    /// Raw CSS emitted after the dialog for the class names that BuildDialogContent assigns; below
    /// 640px wide, the amount and reference fields stack in a single column.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .settlement-dialog {
                display: flex;
                flex-direction: column;
                gap: 14px;
                width: min(430px, 84vw);
            }

            .settlement-hero {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 14px;
                padding: 16px;
                border: 1px solid rgba(15, 118, 110, .18);
                border-radius: 16px;
                background: linear-gradient(135deg, #f0fdfa, #fff);
            }

            .settlement-hero span,
            .settlement-note span {
                display: block;
                color: #64748b;
                font-size: .68rem;
                font-weight: 900;
                letter-spacing: .08em;
                text-transform: uppercase;
            }

            .settlement-hero strong {
                display: block;
                margin-top: 4px;
                color: #0f766e;
                font-size: 1.65rem;
                font-weight: 950;
            }

            .settlement-hero small {
                color: #475569;
                font-weight: 800;
            }

            .settlement-hero .mud-icon-root {
                color: #0f766e;
                padding: 10px;
                border-radius: 14px;
                background: #ccfbf1;
            }

            .settlement-methods {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 8px;
            }

            .settlement-method {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                gap: 7px;
                min-height: 42px;
                border: 1px solid #dbe5e0;
                border-radius: 14px;
                background: #fff;
                color: #334155;
                font-weight: 900;
            }

            .settlement-method.active {
                border-color: #0f766e;
                background: #0f766e;
                color: #fff;
                box-shadow: 0 10px 22px rgba(15, 118, 110, .2);
            }

            .settlement-fields {
                display: grid;
                grid-template-columns: minmax(130px, .8fr) minmax(0, 1.2fr);
                gap: 10px;
            }

            .settlement-note {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 10px;
                padding: 10px 12px;
                border-radius: 14px;
                background: #f8fafc;
                color: #0f172a;
                font-weight: 900;
            }

            @media (max-width: 640px) {
                .settlement-dialog {
                    width: auto;
                }

                .settlement-fields {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """;

    /// <summary>
    /// Cascaded in when the dialog is shown through MudBlazor's dialog service; if it is null,
    /// Apply and Cancel do nothing because of the ?. calls.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    /// <summary>
    /// Shown in the hero block, used as the amount field's Max, used in the confirm button's
    /// Disabled check, and used as the clamp in Apply.
    /// </summary>
    [Parameter] public decimal OutstandingAmount { get; set; }
    [Parameter] public bool IsRefund { get; set; }
    [Parameter] public string InvoiceNumber { get; set; } = string.Empty;
    [Parameter] public string CustomerName { get; set; } = "Walk-in Customer";
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    /// <summary>
    /// Starts as Cash, so the first button is marked active on the first render.
    /// </summary>
    private PaymentMethod _method = PaymentMethod.Cash;
    /// <summary>
    /// Stays at 0 until OnInitializedAsync copies OutstandingAmount into it.
    /// </summary>
    private decimal _amount;
    private string _referenceNumber = string.Empty;

    /// <summary>
    /// The hint follows the selected method; Cash, and any value not listed, gets the generic note.
    /// </summary>
    private string ReferencePlaceholder => _method switch
    {
        PaymentMethod.Card => "Card ref / last 4 digits",
        PaymentMethod.Upi => "UPI transaction id",
        _ => "Optional note"
    };

    /// <summary>
    /// The content and actions are passed as RenderFragment delegates, so MudDialog renders them
    /// inside its own layout; the fixed sequence numbers let Blazor diff renders by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, StyleMarkup);
    }

    /// <summary>
    /// Builds four blocks inside .settlement-dialog: the hero summary, the method buttons, the
    /// input fields and the remaining-balance note.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settlement-dialog");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settlement-hero");
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "span");
        // The heading, icon, note label and confirm label all switch on IsRefund; the amount logic
        // is the same for both modes.
        builder.AddContent(6, IsRefund ? "Refund settlement" : "Payment collection");
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.OpenElement(8, "strong");
        builder.AddContent(9, CurrencyDisplay.Format(OutstandingAmount));
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");
        builder.OpenElement(11, "small");
        builder.AddContent(12, InvoiceNumber);
        builder.AddMarkupContent(13, " · ");
        builder.AddContent(14, CustomerName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, " ");
        builder.OpenComponent<MudIcon>(16);
        builder.AddComponentParameter(17, "Icon", IsRefund ? RefundIcon : CollectionIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "settlement-methods");
        // Sequence numbers 21–30 repeat on each pass, which is how Blazor expects loop bodies to
        // be numbered.
        foreach (var method in SettlementMethods)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", MethodClass(method));
            // Each foreach iteration has its own method variable, so each button selects its own
            // method; because the callback targets this component, it re-renders after a click and
            // MethodClass moves the active class.
            builder.AddAttribute(24, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMethod(method)));
            builder.OpenComponent<MudIcon>(25);
            builder.AddComponentParameter(26, "Icon", MethodIcon(method));
            builder.AddComponentParameter(27, "Size", Size.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(28, " ");
            builder.OpenElement(29, "span");
            // Renders the enum member's name as the button label.
            builder.AddContent(30, method);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(31, " ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "settlement-fields");
        // Immediate updates _amount on each keystroke, so the balance note and the confirm
        // button's Disabled state refresh while the user types, not only on blur.
        builder.OpenComponent<MudNumericField<decimal>>(34);
        builder.AddComponentParameter(35, "Label", "Amount");
        builder.AddComponentParameter(36, "Variant", Variant.Outlined);
        builder.AddComponentParameter(37, "Min", 0.01m);
        builder.AddComponentParameter(38, "Max", OutstandingAmount);
        builder.AddComponentParameter(39, "Immediate", true);
        builder.AddComponentParameter(40, "Adornment", Adornment.Start);
        builder.AddComponentParameter(41, "AdornmentText", CurrencyDisplay.Current.CurrencySymbol);
        builder.AddComponentParameter(42, "Value", _amount);
        builder.AddComponentParameter(43, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => _amount = value));
        builder.CloseComponent();
        builder.AddMarkupContent(44, " ");
        builder.OpenComponent<MudTextField<string>>(45);
        builder.AddComponentParameter(46, "Label", "Reference (optional)");
        builder.AddComponentParameter(47, "Variant", Variant.Outlined);
        builder.AddComponentParameter(48, "Immediate", true);
        builder.AddComponentParameter(49, "Placeholder", ReferencePlaceholder);
        builder.AddComponentParameter(50, "Value", _referenceNumber);
        builder.AddComponentParameter(51, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _referenceNumber = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(52, " ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "settlement-note");
        builder.OpenElement(55, "span");
        builder.AddContent(56, IsRefund ? "Refund balance" : "Balance due");
        builder.CloseElement();
        builder.AddMarkupContent(57, " ");
        builder.OpenElement(58, "strong");
        // Remaining balance is floored at zero. For example, with 500 outstanding, entering 200
        // shows 300, and entering 600 shows 0 instead of -100.
        builder.AddContent(59, CurrencyDisplay.Format(Math.Max(0m, OutstandingAmount - _amount)));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the Cancel and confirm buttons; their clicks call Cancel and Apply.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, " ");
        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "Color", Color.Primary);
        // Blocks confirmation for amounts outside (0, OutstandingAmount]. With 500 outstanding, 0
        // and 500.01 disable the button, while 0.01 and 500 enable it.
        builder.AddComponentParameter(8, "Disabled", _amount <= 0m || _amount > OutstandingAmount);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        builder.AddAttribute(10, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, IsRefund ? "Settle Refund" : "Collect")));
        builder.CloseComponent();
    }

    /// <summary>
    /// The currency settings are awaited before the amount is prefilled, so by default the dialog
    /// settles the full balance.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CurrencyDisplay.LoadAsync();
        _amount = OutstandingAmount;
    }

    private void SelectMethod(PaymentMethod method)
    {
        _method = method;
    }

    /// <summary>
    /// An inactive button gets a trailing space instead of "active", which does not change how the
    /// class attribute applies.
    /// </summary>
    private string MethodClass(PaymentMethod method) =>
        $"settlement-method {(_method == method ? "active" : string.Empty)}";

    /// <summary>
    /// Returns SVG markup for each method's button icon; Cash, and any method without its own case,
    /// falls to the default arm.
    /// </summary>
    private static string MethodIcon(PaymentMethod method) => method switch
    {
        PaymentMethod.Card => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>",
        PaymentMethod.Upi => "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>",
        _ => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>"
    };

    /// <summary>
    /// Math.Min clamps the amount to the balance even though the button is already disabled above
    /// it. A blank or whitespace-only reference becomes null, and any other reference is trimmed,
    /// so "  1234 " is sent as "1234".
    /// </summary>
    private void Apply()
    {
        MudDialog?.Close(DialogResult.Ok(new CollectInvoicePaymentDto
        {
            Amount = Math.Min(_amount, OutstandingAmount),
            Method = _method,
            ReferenceNumber = string.IsNullOrWhiteSpace(_referenceNumber)
                ? null
                : _referenceNumber.Trim()
        }));
    }

    /// <summary>
    /// Closes the dialog with a cancelled result, so callers receive no payment DTO.
    /// </summary>
    private void Cancel() => MudDialog?.Cancel();
}
