/*
 * Backs a PIN keypad dialog. It starts from the Pin parameter reduced to digits and cut to
 * MaxPinLength. Keys append a digit up to that limit, backspace removes the last digit, clear
 * empties the PIN, and submit closes with the entered string.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class StaffPinDialDialog
{
    private const int MinPinLength = 4;
    private const int MaxPinLength = 8;
    private static readonly char[] Digits = ['1', '2', '3', '4', '5', '6', '7', '8', '9'];

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public string Pin { get; set; } = string.Empty;

    private string _pin = string.Empty;

    protected override void OnInitialized()
    {
        // Drops non-digit characters before truncating, so "12a3456789" becomes "12345678". A null
        // Pin gives an empty start.
        _pin = new string((Pin ?? string.Empty).Where(char.IsDigit).Take(MaxPinLength).ToArray());
    }

    private void AddDigit(char digit)
    {
        // Presses beyond eight digits are ignored.
        if (_pin.Length < MaxPinLength)
        {
            _pin += digit;
        }
    }

    private void Backspace()
    {
        if (_pin.Length > 0)
        {
            // The range drops only the last character; an empty PIN is left unchanged.
            _pin = _pin[..^1];
        }
    }

    private void Clear() => _pin = string.Empty;

    private void Submit() => MudDialog.Close(DialogResult.Ok(_pin));

    private void Cancel() => MudDialog.Cancel();
}
