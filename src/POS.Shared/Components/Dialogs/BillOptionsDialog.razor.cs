/*
 * Builds the bill options dialog as a hand-written render tree inside a MudBlazor dialog. It has
 * three toggle rows for quick bill, print later and loyalty, a header counting how many are on,
 * and a grid of one-shot action buttons. Toggling changes only this component's properties, and
 * each click re-renders it. Nothing reaches the caller until the dialog closes. Apply and every
 * action button close it with a BillOptionsResult carrying all three toggle values. Cancel closes
 * it with no result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public class BillOptionsDialog : ComponentBase
{
    /// <summary>
    /// Valueless attribute added to every element built here. The same token is also written inline
    /// in the markup string literals, so both spellings must stay identical for all elements to
    /// carry it.
    /// </summary>
    private const string Scope = "b-9chzh1ffr6";

    /// <summary>
    /// Each icon constant is raw SVG inner markup, handed unchanged to MudIcon's Icon parameter by
    /// RenderIcon.
    /// </summary>
    private const string TuneIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>";
    private const string QuickIcon = "<path d=\"M11 21h-1l1-7H7.5c-.58 0-.57-.32-.38-.66.19-.34.05-.08.07-.12C8.48 10.94 10.42 7.54 13 3h1l-1 7h3.5c.49 0 .56.33.47.51l-.07.15C12.96 17.55 11 21 11 21z\"/>";
    private const string CheckIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string PrintLaterIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19.1 17H22v-6c0-1.7-1.3-3-3-3h-9l9.1 9zm-.1-7c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm-1-3V3H6v1.1L9 7zM1.2 1.8L0 3l4.9 5C3.3 8.1 2 9.4 2 11v6h4v4h11.9l3 3 1.3-1.3-21-20.9zM8 19v-5h2.9l5 5H8z\"/>";
    private const string LoyaltyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zm4.24 16L12 15.45 7.77 18l1.12-4.81-3.73-3.23 4.92-.42L12 5l1.92 4.53 4.92.42-3.73 3.23L16.23 18z\"/>";
    private const string OfferIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"m21.41 11.58-9-9C12.05 2.22 11.55 2 11 2H4c-1.1 0-2 .9-2 2v7c0 .55.22 1.05.59 1.42l9 9c.36.36.86.58 1.41.58.55 0 1.05-.22 1.41-.59l7-7c.37-.36.59-.86.59-1.41 0-.55-.23-1.06-.59-1.42zM5.5 7C4.67 7 4 6.33 4 5.5S4.67 4 5.5 4 7 4.67 7 5.5 6.33 7 5.5 7z\"/>";
    private const string HoldIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M12,2C6.48,2,2,6.48,2,12s4.48,10,10,10s10-4.48,10-10S17.52,2,12,2z M11,16H9V8h2V16z M15,16h-2V8h2V16z\"/></g></g>";
    private const string ReturnIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm4 12h-4v3l-5-5 5-5v3h4v4z\"/>";
    private const string ClearIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
    private const string RecallIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog service. Apply, ApplyAction and Cancel all close
    /// the dialog through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// The three toggle parameters start as the caller's values. From then on they are flipped in
    /// place by the row click handlers and only leave through BillOptionsResult.
    /// </summary>
    [Parameter] public bool QuickBill { get; set; } = true;
    [Parameter] public bool PrintLater { get; set; }
    [Parameter] public bool Loyalty { get; set; }
    [Parameter] public bool HasItems { get; set; }
    [Parameter] public bool IsSalesReturn { get; set; }
    /// <summary>
    /// Drives both the Recall label and whether Recall is enabled.
    /// </summary>
    [Parameter] public int ParkedCount { get; set; }
    [Parameter] public bool CanUseOffers { get; set; }

    /// <summary>
    /// Counts the toggles that are on. For example, QuickBill true, PrintLater false and Loyalty
    /// true gives 2, shown as "2 active". It is recomputed on every render, so it follows each
    /// toggle click.
    /// </summary>
    private int ActiveCount => new[] { QuickBill, PrintLater, Loyalty }.Count(active => active);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Content and actions are passed as RenderFragment delegates built from the two methods
        // below. MudDialog places them in its body and footer.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers here are fixed literals so the renderer can diff the tree across renders.
    /// The helper calls each take one outer number and open their own region for their inner
    /// numbering.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bill-options-dialog");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "bill-options-hero");
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "bill-options-hero-icon");
        builder.AddAttribute(8, Scope);
        RenderIcon(builder, 9, TuneIcon);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n                ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, Scope);
        builder.AddMarkupContent(13, "<span b-9chzh1ffr6>Bill controls</span>\n                    ");
        builder.OpenElement(14, "strong");
        builder.AddAttribute(15, Scope);
        // Reads ActiveCount at render time. The header changes as soon as a toggle click causes a
        // re-render.
        builder.AddContent(16, ActiveCount);
        builder.AddContent(17, " active");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n\n            ");

        builder.OpenElement(19, "section");
        builder.AddAttribute(20, "class", "bill-options-section");
        builder.AddAttribute(21, Scope);
        builder.AddMarkupContent(22, "<div class=\"bill-options-section-title\" b-9chzh1ffr6>Billing mode</div>\n                ");
        // The toggle lambda writes the component property directly. The next render passes the new
        // value back in as isOn.
        RenderToggleRow(builder, 23, QuickBill, () => QuickBill = !QuickBill, "quick", QuickIcon,
            "Quick bill", "Faster counter sale flow");
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n\n            ");

        builder.OpenElement(25, "section");
        builder.AddAttribute(26, "class", "bill-options-section");
        builder.AddAttribute(27, Scope);
        builder.AddMarkupContent(28, "<div class=\"bill-options-section-title\" b-9chzh1ffr6>Receipt and customer</div>\n                ");
        RenderToggleRow(builder, 29, PrintLater, () => PrintLater = !PrintLater, "print", PrintLaterIcon,
            "Print later", "Save receipt without instant print");
        builder.AddMarkupContent(30, "\n\n                ");
        RenderToggleRow(builder, 31, Loyalty, () => Loyalty = !Loyalty, "loyalty", LoyaltyIcon,
            "Loyalty", "Mark sale for customer rewards");
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n\n            ");

        builder.OpenElement(33, "section");
        builder.AddAttribute(34, "class", "bill-options-section");
        builder.AddAttribute(35, Scope);
        builder.AddMarkupContent(36, "<div class=\"bill-options-section-title\" b-9chzh1ffr6>Common actions</div>\n                ");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "bill-option-grid");
        builder.AddAttribute(39, Scope);
        // Enabled only when the bill has items and offers are allowed. If either flag is false,
        // the button is disabled.
        RenderActionButton(builder, 40, BillOptionAction.Offer, OfferIcon, "Offer / Coupon", disabled: !HasItems || !CanUseOffers);
        builder.AddMarkupContent(41, "\n                    ");
        RenderActionButton(builder, 42, BillOptionAction.Hold, HoldIcon, "Hold", disabled: !HasItems);
        builder.AddMarkupContent(43, "\n                    ");
        // No disabled value is passed, so the return button is always clickable. An empty class
        // string is emitted when return is off and "active" when it is on.
        RenderActionButton(builder, 44, BillOptionAction.SalesReturn, ReturnIcon, IsSalesReturn ? "Return on" : "Return",
            cssClass: IsSalesReturn ? "active" : string.Empty);
        builder.AddMarkupContent(45, "\n                    ");
        RenderActionButton(builder, 46, BillOptionAction.Clear, ClearIcon, "Cancel", disabled: !HasItems);
        builder.AddMarkupContent(47, "\n                    ");
        // The label shows the parked count, for example "Recall 3". A count of zero or less
        // disables the button.
        RenderActionButton(builder, 48, BillOptionAction.Recall, RecallIcon, "Recall " + ParkedCount, disabled: ParkedCount <= 0);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n        ");
        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "Color", Color.Primary);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Apply")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one clickable row whose class, On/Off text and trailing check icon all follow isOn.
    /// OpenRegion lets its inner sequence numbers restart at 0 each time it is called, so the three
    /// calls with different outer numbers do not clash during diffing.
    /// </summary>
    private void RenderToggleRow(RenderTreeBuilder builder, int sequence, bool isOn, Action toggle,
        string iconClass, string icon, string title, string description)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "bill-option-row " + (isOn ? "active" : string.Empty));
        // Creating the callback with this as receiver makes the component re-render after toggle
        // runs. That re-render is what refreshes the row and the header count.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
        builder.AddAttribute(4, Scope);
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "bill-option-icon " + iconClass);
        builder.AddAttribute(7, Scope);
        RenderIcon(builder, 8, icon);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n                    ");
        // Title and description are joined into a raw markup string, so they are inserted as HTML
        // rather than as text content.
        builder.AddMarkupContent(10,
            "<span class=\"bill-option-copy\" b-9chzh1ffr6><strong b-9chzh1ffr6>" + title +
            "</strong>\n                        <small b-9chzh1ffr6>" + description +
            "</small></span>\n                    ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "bill-option-state");
        builder.AddAttribute(13, Scope);
        builder.AddContent(14, isOn ? "On" : "Off");
        builder.CloseElement();
        // The check icon is emitted only for rows that are on. Its fixed sequence number keeps the
        // diff stable when it appears or disappears.
        if (isOn)
        {
            RenderIcon(builder, 15, CheckIcon);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// disabled and cssClass are optional. A null value omits the attribute entirely, while a
    /// non-null value is always written, even when false or empty.
    /// </summary>
    private void RenderActionButton(RenderTreeBuilder builder, int sequence, BillOptionAction action,
        string icon, string label, bool? disabled = null, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        if (disabled.HasValue)
        {
            builder.AddAttribute(2, "disabled", disabled.Value);
        }
        if (cssClass is not null)
        {
            builder.AddAttribute(3, "class", cssClass);
        }
        // Each button captures its own action value. A click closes the dialog at once rather than
        // toggling any state.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyAction(action)));
        builder.AddAttribute(5, Scope);
        RenderIcon(builder, 6, icon);
        builder.AddMarkupContent(7, "\n                        ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, Scope);
        builder.AddContent(10, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static because it touches no instance state. It wraps a small MudIcon in its own region so
    /// callers can place it at any outer sequence number.
    /// </summary>
    private static void RenderIcon(RenderTreeBuilder builder, int sequence, string icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Closes with the current toggles and Action None, so the caller applies only the toggle
    /// settings.
    /// </summary>
    private void Apply()
    {
        MudDialog.Close(DialogResult.Ok(new BillOptionsResult(QuickBill, PrintLater, Loyalty, BillOptionAction.None)));
    }

    /// <summary>
    /// Same result as Apply but carrying the chosen action. Pressing an action button therefore
    /// also commits any toggle changes made before it.
    /// </summary>
    private void ApplyAction(BillOptionAction action)
    {
        MudDialog.Close(DialogResult.Ok(new BillOptionsResult(QuickBill, PrintLater, Loyalty, action)));
    }

    /// <summary>
    /// Closes with a cancelled result, so toggle changes made in the dialog are not returned.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// None marks a plain Apply. Every other value matches exactly one button in the action grid.
    /// </summary>
    public enum BillOptionAction
    {
        None,
        Offer,
        Hold,
        SalesReturn,
        Clear,
        Recall
    }

    /// <summary>
    /// Result handed back through DialogResult.Ok. It holds the final toggle states plus the chosen
    /// action, if any.
    /// </summary>
    public sealed record BillOptionsResult(bool QuickBill, bool PrintLater, bool Loyalty, BillOptionAction Action);
}
