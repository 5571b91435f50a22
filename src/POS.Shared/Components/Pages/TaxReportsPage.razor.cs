using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Tax Reports page. Four tabs: Summary, Filing, Reconcile and Registers.
/// </summary>
public partial class TaxReportsPage : ComponentBase
{
    /// <summary>
    /// These values are the tab keys stored in _activeTab. The page opens on Summary.
    /// </summary>
    private const string SummaryTab = "summary";
    private const string FilingTab = "filing";
    private const string ReconcileTab = "reconcile";
    private const string RegistersTab = "registers";
}
