/*
 * Declares a private nested record that only the tax reports page class can reach, holding
 * supplier details.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// Equality compares all four fields by value, and arguments left out leave InvoiceNumber empty
    /// and Sign at 1.
    /// </summary>
    private sealed record SupplierContext(string Name, string Gstin, string InvoiceNumber = "", int Sign = 1);
}
