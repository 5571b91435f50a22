/*
 * Code-behind for a customers page, open only to authorized users: it loads currency display
 * settings first, then the customer list from the API, and filters that list in memory by a search
 * term. An edit dialog adds or changes a customer. After a save or delete succeeds, a snackbar is
 * shown and the whole list is reloaded. An unreachable API, or an error the client throws, becomes
 * a snackbar message instead of escaping the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(POS.Shared.Components.Layout.PosMainLayout))]
public partial class CustomersPage
{
    private List<CustomerDto> _customers = [];
    private string? _search;
    private string? _errorMessage;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    [Inject]
    private CustomersApiClient CustomersApiClient { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await CurrencyDisplay.LoadAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Recomputed on every read. A null or blank search returns every customer; otherwise it keeps
    /// case-insensitive substring matches on name, phone or email, and a missing phone or email
    /// counts as no match.
    /// </summary>
    private IEnumerable<CustomerDto> FilteredCustomers =>
        _customers.Where(customer =>
            string.IsNullOrWhiteSpace(_search)
            || customer.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || (customer.PhoneNumber?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false)
            || (customer.Email?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false));

    private async Task LoadAsync()
    {
        var result = await CustomersApiClient.GetAllAsync();
        // A failed load keeps the error text and falls back to an empty list, so the filter never
        // sees null.
        _errorMessage = result.ErrorMessage;
        _customers = result.Data ?? [];
    }

    private async Task OpenEditorAsync(CustomerUpsertDto model)
    {
        var parameters = new DialogParameters
        {
            ["Model"] = model
        };

        // An Id of zero marks a new customer, and that picks the dialog title.
        var dialog = await DialogService.ShowAsync<CustomerEditDialog>(
            model.Id == 0 ? "Add Customer" : "Edit Customer",
            parameters);
        var result = await dialog.Result;

        // A cancelled dialog, or one returning anything but an upsert model, ends here without
        // calling the API.
        if (result is null || result.Canceled || result.Data is not CustomerUpsertDto updatedModel)
        {
            return;
        }

        try
        {
            await CustomersApiClient.SaveAsync(updatedModel);
            Snackbar.Add("Customer saved successfully.", Severity.Success);
            // Reloading only after a save succeeds keeps the old list on screen when saving fails.
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to save customer because the POS API is not reachable.", Severity.Warning);
        }
        catch (InvalidOperationException ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task DeleteAsync(int id)
    {
        try
        {
            await CustomersApiClient.DeleteAsync(id);
            Snackbar.Add("Customer deleted.", Severity.Warning);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to delete customer because the POS API is not reachable.", Severity.Warning);
        }
        catch (POS.Shared.Exceptions.BusinessRuleException ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Copies a customer onto an upsert model field by field, keeping its Id so OpenEditorAsync
    /// titles it an edit unless the Id is zero.
    /// </summary>
    private static CustomerUpsertDto ToUpsertModel(CustomerDto customer)
    {
        return new CustomerUpsertDto
        {
            Id = customer.Id,
            Name = customer.Name,
            PhoneNumber = customer.PhoneNumber,
            Email = customer.Email,
            Address = customer.Address,
            Gstin = customer.Gstin,
            LegalName = customer.LegalName,
            PlaceOfSupply = customer.PlaceOfSupply,
            DateOfBirth = customer.DateOfBirth,
            AnniversaryDate = customer.AnniversaryDate,
            IsActive = customer.IsActive
        };
    }
}
