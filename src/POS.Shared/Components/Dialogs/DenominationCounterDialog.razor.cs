/*
 * Lets the user build a cash amount from denomination counts and returns the sum with a text
 * summary. Each line holds one value with its count, and adding a value already listed raises that
 * line's count instead of adding a second line. Apply closes the dialog with the current Total and
 * Summary; Cancel closes it with no result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class DenominationCounterDialog
{
    /// <summary>
    /// Ordered from largest to smallest value.
    /// </summary>
    private static readonly decimal[] Denominations =
    {
        2000M,
        500M,
        200M,
        100M,
        50M,
        20M,
        10M,
        5M,
        2M,
        1M
    };

    private readonly List<DenominationLine> _lines = new();
    private decimal _selectedValue = 500M;
    private int _count = 1;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    [Parameter]
    public decimal StartingAmount { get; set; }

    [Parameter]
    public string Title { get; set; } = "Add Denominations";

    /// <summary>
    /// Math.Max(1, …) shows at least one unit, so 500 with a count of 0 previews 500.
    /// </summary>
    private decimal LineTotal => _selectedValue * Math.Max(1, _count);

    private decimal Total => _lines.Sum(line => line.Total);

    /// <summary>
    /// Example: a 500 line with count 3 gives "{formatted 500} x 3 = 1500.00", and lines are joined
    /// with ", ".
    /// </summary>
    private string Summary =>
        string.Join(", ", _lines.Select(line => $"{FormatValue(line.Value)} x {line.Count} = {line.Total:0.00}"));

    protected override void OnInitialized()
    {
        // A StartingAmount of zero or less adds no line; a positive one becomes a single line of
        // that value with count 1.
        if (StartingAmount > 0)
        {
            _lines.Add(new DenominationLine(StartingAmount, 1));
        }
    }

    private void AddLine()
    {
        // A count of zero or less is ignored and is not reset to 1.
        if (_count <= 0)
        {
            return;
        }

        // Example: with a 100 x 2 line present, adding 100 x 3 makes it 100 x 5.
        var existing = _lines.FirstOrDefault(line => line.Value == _selectedValue);
        if (existing is null)
        {
            _lines.Add(new DenominationLine(_selectedValue, _count));
        }
        else
        {
            existing.Count += _count;
        }

        _count = 1;
    }

    private void SelectDenomination(decimal value)
    {
        _selectedValue = value;
    }

    private string DenominationButtonClass(decimal value)
    {
        return _selectedValue == value ? "active" : string.Empty;
    }

    private void SetLineCount(DenominationLine line, int value)
    {
        // Counts below 1 are raised to 1, so a line only goes away through RemoveLine.
        line.Count = Math.Max(1, value);
    }

    private void RemoveLine(DenominationLine line)
    {
        _lines.Remove(line);
    }

    private void Apply()
    {
        MudDialog.Close(DialogResult.Ok(new DenominationResult(Total, Summary)));
    }

    private void Cancel() => MudDialog.Cancel();

    private string FormatValue(decimal value)
    {
        return CurrencyDisplay.Format(value);
    }

    private sealed class DenominationLine
    {
        public DenominationLine(decimal value, int count)
        {
            Value = value;
            Count = count;
        }

        public decimal Value { get; }
        public int Count { get; set; }
        public decimal Total => Value * Count;
    }

    public sealed record DenominationResult(decimal Total, string Summary);
}
