/*
 * Shows a MudBlazor dialog for editing a customer, built in C# with RenderTreeBuilder instead of
 * Razor markup. BuildRenderTree puts the form in the dialog's content slot and the Cancel and Save
 * buttons in its actions slot. Each field's ValueChanged callback writes straight into Model, so
 * edits change that object as the user types. Save validates the captured form and closes with
 * Model as the Ok result, while Cancel closes without one and leaves any edits already made on
 * Model.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public class CustomerEditDialog : ComponentBase
{
    /// <summary>
    /// Cascaded in by the dialog host and used only to close or cancel the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty DTO when the caller passes no Model.
    /// </summary>
    [Parameter] public CustomerUpsertDto Model { get; set; } = new();

    /// <summary>
    /// Set by the reference capture in RenderDialogContent, so it stays null until the first render
    /// and SaveAsync depends on that render having happened.
    /// </summary>
    private MudForm _form = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // Casting the method group to RenderFragment lets MudDialog call it when it renders that
        // slot.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "Model", Model);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(formBuilder =>
        {
            formBuilder.OpenComponent<MudGrid>(0);
            formBuilder.AddAttribute(1, "ChildContent", (RenderFragment)RenderFields);
            formBuilder.CloseComponent();
        }));
        // Comes after the attribute frames because Blazor requires attributes to come before other
        // frames of a component.
        builder.AddComponentReferenceCapture(3, value => _form = (MudForm)value);
        builder.CloseComponent();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        // A null width means full width at every size. Name is the only field marked required, so
        // it is the only input that validation can reject here.
        RenderItem(builder, null, b => RenderTextField(b, "Customer name", Model.Name, v => Model.Name = v, required: true));
        RenderItem(builder, 6, b => RenderTextField(b, "Phone number", Model.PhoneNumber, v => Model.PhoneNumber = v));
        RenderItem(builder, 6, b => RenderTextField(b, "Email", Model.Email, v => Model.Email = v));
        RenderItem(builder, null, b => RenderTextField(b, "Address", Model.Address, v => Model.Address = v, lines: 3));
        RenderItem(builder, 6, b => RenderTextField(b, "GSTIN", Model.Gstin, v => Model.Gstin = v, helperText: "Optional, for B2B tax invoices."));
        RenderItem(builder, 6, b => RenderTextField(b, "Legal business name", Model.LegalName, v => Model.LegalName = v));
        RenderItem(builder, null, b => RenderTextField(b, "Place of supply", Model.PlaceOfSupply, v => Model.PlaceOfSupply = v, helperText: "State/location used for GST reporting."));
        RenderItem(builder, 6, b => RenderDatePicker(b, "DOB", Model.DateOfBirth, v => Model.DateOfBirth = v));
        RenderItem(builder, 6, b => RenderDatePicker(b, "Anniversary Date", Model.AnniversaryDate, v => Model.AnniversaryDate = v));
        RenderItem(builder, null, b =>
        {
            b.OpenComponent<MudCheckBox<bool>>(0);
            b.AddComponentParameter(1, "Label", "Active customer");
            b.AddComponentParameter(2, "Value", Model.IsActive);
            b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Model.IsActive = v));
            b.CloseComponent();
        });
    }

    /// <summary>
    /// With sm 6 the item is full width on extra-small screens and half a row from the sm
    /// breakpoint up, so fields pair two per row. When sm is null, sequence 2 is skipped, which is
    /// allowed because sequence numbers only need to increase.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each optional setting keeps a fixed sequence number whether or not it is emitted, so diffing
    /// stays stable across renders.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, string label, string value, Action<string> setter,
        bool required = false, int? lines = null, string? helperText = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(2, "Required", true);
        }
        if (lines.HasValue)
        {
            builder.AddComponentParameter(3, "Lines", lines.Value);
        }
        if (helperText != null)
        {
            builder.AddComponentParameter(4, "HelperText", helperText);
        }
        builder.AddComponentParameter(5, "Value", value);
        // Using this as the receiver re-renders the dialog after the setter runs, so the field
        // shows the stored value.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.CloseComponent();
    }

    private void RenderDatePicker(RenderTreeBuilder builder, string label, DateTime? date, Action<DateTime?> setter)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        // Clearable lets the user reset the date to null, which the setter then stores.
        builder.AddComponentParameter(2, "Clearable", true);
        builder.AddComponentParameter(3, "Date", date);
        builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setter));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancel")));
        builder.CloseComponent();

        // The numbering continues from 4 because both buttons are built in the same fragment.
        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Save")));
        builder.CloseComponent();
    }

    private async Task SaveAsync()
    {
        await _form.ValidateAsync();
        // IsValid is read only after validation has finished.
        if (!_form.IsValid) return;
        // The result carries the same Model instance the fields have been editing.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel() => MudDialog.Cancel();
}
