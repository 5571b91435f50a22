/*
 * Code-behind for a MudBlazor dialog that collects the opening cash, notes and, optionally,
 * another staff member to open a shift for. Opening cash starts at the suggested amount and can be
 * replaced by the total from a nested denomination counter dialog, whose summary is later added to
 * the notes. Open closes the dialog with an OpenShiftDialogResult, and Cancel closes it as
 * canceled. The staff picker searches a filtered, sorted list that leaves out the current user.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public partial class OpenShiftDialog
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Parameter]
    public string OutletName { get; set; } = "Outlet";

    [Parameter]
    public int OutletId { get; set; }

    [Parameter]
    public string CurrentUserDisplayName { get; set; } = string.Empty;

    [Parameter]
    public decimal SuggestedOpeningCash { get; set; }

    [Parameter]
    public bool CanOpenForStaff { get; set; }

    [Parameter]
    public int? CurrentStaffUserId { get; set; }

    [Parameter]
    public List<StaffUserDto> StaffUsers { get; set; } = new();

    private decimal OpeningCash { get; set; }
    private string Notes { get; set; } = string.Empty;
    private string _denominationSummary = string.Empty;
    private StaffUserDto? OpenForStaffUser { get; set; }

    /// <summary>
    /// Keeps active staff other than the current user who are assigned to OutletId, then sorts by
    /// role and then name. An OutletId of zero or less skips the outlet check.
    /// </summary>
    private IEnumerable<StaffUserDto> EligibleStaffUsers =>
        StaffUsers
            .Where(staff => staff.IsActive && !IsCurrentStaffUser(staff) && (OutletId <= 0 || staff.OutletIds.Contains(OutletId)))
            .OrderBy(staff => staff.RoleName)
            .ThenBy(staff => staff.FullName);

    /// <summary>
    /// If the id is missing or differs, a trimmed, case-insensitive name match still counts, so
    /// another staff member with the same display name is also treated as current.
    /// </summary>
    private bool IsCurrentStaffUser(StaffUserDto staff)
    {
        if (CurrentStaffUserId.HasValue && staff.Id == CurrentStaffUserId.Value)
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(CurrentUserDisplayName)
            && string.Equals(staff.FullName.Trim(), CurrentUserDisplayName.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs once, so the suggestion only seeds the field and is not reapplied over the user's
    /// edits.
    /// </summary>
    protected override void OnInitialized()
    {
        OpeningCash = SuggestedOpeningCash;
    }

    private void Open()
    {
        var notesWithDenominations = Notes;
        // Example: notes "Float short" with summary "2 x 50" become "Float short", a newline, then
        // "Opening denominations: 2 x 50". Empty notes give only the denominations line.
        if (!string.IsNullOrWhiteSpace(_denominationSummary))
        {
            notesWithDenominations = string.IsNullOrWhiteSpace(notesWithDenominations)
                ? $"Opening denominations: {_denominationSummary}"
                : $"{notesWithDenominations}{Environment.NewLine}Opening denominations: {_denominationSummary}";
        }

        // With no staff member chosen, the result carries a null staff id.
        MudDialog.Close(DialogResult.Ok(new OpenShiftDialogResult(OpeningCash, notesWithDenominations, OpenForStaffUser?.Id)));
    }

    private async Task OpenDenominationsAsync()
    {
        var parameters = new DialogParameters<DenominationCounterDialog>
        {
            { x => x.Title, "Opening Cash Denominations" }
        };

        var dialog = await DialogService.ShowAsync<DenominationCounterDialog>(
            "Add Denominations",
            parameters,
            new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });

        var result = await dialog.Result;
        // A canceled or missing result leaves the cash and the summary unchanged.
        if (result is null || result.Canceled)
        {
            return;
        }

        // The counted total replaces any amount typed in by hand.
        if (result.Data is DenominationCounterDialog.DenominationResult denominationResult)
        {
            OpeningCash = denominationResult.Total;
            _denominationSummary = denominationResult.Summary;
        }
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private void HandleKeyDown(KeyboardEventArgs args)
    {
        // Enter submits at once through the same path as the Open action.
        if (args.Key == "Enter")
        {
            Open();
        }
    }

    /// <summary>
    /// Matches the text as a case-insensitive substring of name, role, phone or email. Blank text
    /// returns every eligible staff member.
    /// </summary>
    private Task<IEnumerable<StaffUserDto>> SearchEligibleStaffAsync(string? value, CancellationToken cancellationToken)
    {
        IEnumerable<StaffUserDto> items = EligibleStaffUsers;
        if (!string.IsNullOrWhiteSpace(value))
        {
            items = items.Where(item =>
                item.FullName.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.RoleName.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.PhoneNumber.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.Email.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(items);
    }

    private static string FormatStaffOpenLabel(StaffUserDto? staff)
    {
        return staff is null ? string.Empty : $"{staff.FullName} | {staff.RoleName} | {FormatMobile(staff)}";
    }

    private static string FormatStaffContact(StaffUserDto staff)
    {
        return $"{staff.RoleName} | {FormatMobile(staff)}";
    }

    /// <summary>
    /// Returns "No mobile" when the phone number is blank, so the labels never show an empty field.
    /// </summary>
    private static string FormatMobile(StaffUserDto staff)
    {
        return string.IsNullOrWhiteSpace(staff.PhoneNumber) ? "No mobile" : staff.PhoneNumber;
    }

    public sealed record OpenShiftDialogResult(decimal OpeningCash, string Notes, int? OpenForStaffUserId);
}
