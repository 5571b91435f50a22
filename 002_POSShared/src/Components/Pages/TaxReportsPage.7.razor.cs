using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Models.Purchases;
using POS.Shared.Services.Exports;
using POS.Shared.Services.Llm;
using POS.Shared.Services.Tax;
using POS.Shared.State;
using POS.Shared.Utilities;

namespace POS.Shared.Components.Pages;

public partial class TaxReportsPage : ComponentBase
{
    private sealed record ComplianceIssueRow(string Area, string Document, string Message, string Action);
    private sealed record SupplierContext(string Name, string Gstin);
}
