using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class ProductBulkImportDialog : ComponentBase
{
    private ClientTenantDto _selectedClient;
    private OutletDto _selectedOutlet;
    private bool _scopeInitialized;
    private int _bulkClientScopeInputKey;
    private int _bulkOutletScopeInputKey;
    private ProductBulkImportResultDto _result;
    private CategoryDto _defaultCategory;
    private TaxRuleDto _defaultTaxRule;
    private bool _defaultQuickItem;
    private int _pageIndex;
}
