/*
 * Renders the outlet product catalog screen and runs its load, filter, paging, edit, bulk-import
 * and delete flows against the products, categories, owner-admin and workspace API clients.
 * Startup checks roles and claims, then picks the client (super admins only) and the outlet.
 * LoadAsync then fetches categories, products, variant names, units and tax rules for that scope.
 * Filter, sort and page state sit in private fields; the list properties recompute from the loaded
 * products on each render, and each filter setter returns to the first page. Saves go through
 * dialogs; afterwards the saved product is highlighted, its outlet selected and the catalog
 * reloaded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Net.Http;
using System.Security.Claims;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Any authenticated user can reach the route; OnInitializedAsync then applies the finer role and
/// permission check and redirects users who fail it.
/// </summary>
[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/products")]
public class ProductsPage : ComponentBase
{
    /// <summary>
    /// These values are the item values of the View select and also the cases ProductMatchesScope
    /// switches on, so changing one string changes both the stored state and the match.
    /// </summary>
    private static class ProductScopeMode
    {
        public const string All = "all";
        public const string Quick = "quick";
        public const string Regular = "regular";
    }

    /// <summary>
    /// These values are the Sort by option keys; SortForProductPage maps each one to an ordering
    /// and treats any other string as newest first.
    /// </summary>
    private static class ProductSortMode
    {
        public const string Newest = "newest";
        public const string NameAsc = "name_asc";
        public const string NameDesc = "name_desc";
        public const string CategoryAsc = "category_asc";
        public const string CategoryDesc = "category_desc";
    }

    /// <summary>
    /// Awaited once in OnInitializedAsync with the null-forgiving operator, so the page expects an
    /// ancestor to supply the cascading authentication state.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

    /// <summary>
    /// Read from the query string. It drives the super-admin client preselection and is the
    /// fallback client id for API calls and edit models when no client is selected. It also picks
    /// where the Back button goes.
    /// </summary>
    [SupplyParameterFromQuery(Name = "clientId")]
    public int? ClientId { get; set; }

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    [Inject]
    private WorkspaceApiClient WorkspaceApiClient { get; set; } = null!;

    [Inject]
    private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = null!;

    [Inject]
    private CategoriesApiClient CategoriesApiClient { get; set; } = null!;
    [Inject]
    private ProductsApiClient ProductsApiClient { get; set; } = null!;

    /// <summary>
    /// Backing fields for the filter controls. The filtering code reads them directly and only
    /// FocusSavedProduct writes them directly; the UI writes through the properties below so that
    /// paging resets.
    /// </summary>
    private string? _search;
    private int? _selectedCategoryId;
    private string _productScope = ProductScopeMode.All;
    private string _sortMode = ProductSortMode.Newest;
    /// <summary>
    /// The PageSize setter keeps _pageSize to one of _pageSizeOptions. _pageIndex is zero-based,
    /// and ClampPage pulls it back into range after each load.
    /// </summary>
    private int _pageSize = 10;
    private int _pageIndex;
    /// <summary>
    /// Allowed Rows values; the PageSize setter maps anything else to 10.
    /// </summary>
    private readonly int[] _pageSizeOptions = { 5, 10, 20, 50 };
    /// <summary>
    /// Option lists for the View and Sort by selects; the ProductScope and SortMode setters also
    /// check incoming values against them.
    /// </summary>
    private readonly (string Value, string Label)[] _scopeOptions =
    {
        (ProductScopeMode.All, "All products"),
        (ProductScopeMode.Quick, "Quick items"),
        (ProductScopeMode.Regular, "Regular items")
    };
    private readonly (string Value, string Label)[] _sortOptions =
    {
        (ProductSortMode.Newest, "Newest first"),
        (ProductSortMode.NameAsc, "Name A-Z"),
        (ProductSortMode.NameDesc, "Name Z-A"),
        (ProductSortMode.CategoryAsc, "Category A-Z"),
        (ProductSortMode.CategoryDesc, "Category Z-A")
    };
    private string? _errorMessage;
    /// <summary>
    /// True only while a save or bulk import request is in flight; it drives the full-page saving
    /// overlay.
    /// </summary>
    private bool _isSavingProduct;
    /// <summary>
    /// Starts true, so the first render (before OnInitializedAsync finishes) shows the loader and
    /// disables Reload and the pager instead of showing an empty list.
    /// </summary>
    private bool _isLoadingCatalog = true;
    private bool _isSuperAdmin;
    /// <summary>
    /// Catalog data from the last LoadAsync; each list is replaced by reassignment on reload.
    /// </summary>
    private List<ProductDto> _products = new();
    private List<CategoryDto> _categories = new();
    private List<ClientTenantDto> _clients = new();
    /// <summary>
    /// _allOutlets holds every active outlet returned, sorted by name. _outlets is the subset
    /// ApplyClientScope offers in the outlet picker; for a super admin with a selected client it
    /// holds only that client's outlets.
    /// </summary>
    private List<OutletDto> _allOutlets = new();
    private List<OutletDto> _outlets = new();
    /// <summary>
    /// The current scope. LoadAsync sends the client and outlet ids to the API, and the editor and
    /// bulk dialogs refuse to open while _selectedOutlet is null.
    /// </summary>
    private ClientTenantDto? _selectedClient;
    private OutletDto? _selectedOutlet;
    /// <summary>
    /// Business profile passed to the dialogs when no client is selected. For non-super-admins it
    /// is replaced from the workspace experience; super admins keep this default but normally pass
    /// the selected client's code instead.
    /// </summary>
    private string _workspaceBusinessProfileCode = "GENERAL_RETAIL";
    /// <summary>
    /// Reference data loaded alongside the catalog and handed to the edit and bulk import dialogs.
    /// </summary>
    private List<ProductVariantNameDto> _variantNames = new();
    private List<ProductUomDto> _uoms = new();
    private List<TaxRuleDto> _taxRules = new();
    /// <summary>
    /// Id of the product returned by the last save or bulk import. The matching row gets the
    /// last-saved class and badge until another save replaces it.
    /// </summary>
    private int? _lastSavedProductId;

    /// <summary>
    /// UI-facing wrapper over _search. Assigning the same text is a no-op, so the page only resets
    /// on a real change; the text field is Immediate, so this runs on each keystroke.
    /// </summary>
    private string? SearchText
    {
        get => _search;
        set
        {
            if (_search == value)
            {
                return;
            }

            _search = value;
            ResetPage();
        }
    }

    /// <summary>
    /// Same pattern as SearchText, for the category filter. EqualityComparer handles null, so
    /// clearing an already cleared select does not reset the page.
    /// </summary>
    private int? SelectedCategoryId
    {
        get => _selectedCategoryId;
        set
        {
            if (EqualityComparer<int?>.Default.Equals(_selectedCategoryId, value))
            {
                return;
            }

            _selectedCategoryId = value;
            ResetPage();
        }
    }

    /// <summary>
    /// Unknown sizes become 10 before the comparison. For example, assigning 15 stores 10, and
    /// assigning 50 when the size is 10 stores 50 and jumps back to the first page.
    /// </summary>
    private int PageSize
    {
        get => _pageSize;
        set
        {
            var normalized = _pageSizeOptions.Contains(value) ? value : 10;
            if (_pageSize == normalized)
            {
                return;
            }

            _pageSize = normalized;
            ResetPage();
        }
    }

    /// <summary>
    /// Any value missing from _sortOptions falls back to newest first, so the stored mode is always
    /// one of the listed keys.
    /// </summary>
    private string SortMode
    {
        get => _sortMode;
        set
        {
            var normalized = _sortOptions.Any(option => option.Value == value)
                ? value
                : ProductSortMode.Newest;
            if (_sortMode == normalized)
            {
                return;
            }

            _sortMode = normalized;
            ResetPage();
        }
    }

    /// <summary>
    /// Normalizes like SortMode; unknown values become All, which ProductMatchesScope treats as no
    /// filter.
    /// </summary>
    private string ProductScope
    {
        get => _productScope;
        set
        {
            var normalized = _scopeOptions.Any(option => option.Value == value)
                ? value
                : ProductScopeMode.All;
            if (_productScope == normalized)
            {
                return;
            }

            _productScope = normalized;
            ResetPage();
        }
    }

    /// <summary>
    /// Applies the category, scope and search filters to the loaded products, then sorts the
    /// result. As a computed property it reruns the whole query on each read. One render reads it
    /// through PagedProducts, TotalPages, PageText, PageRangeText and the insight counts.
    /// </summary>
    private List<ProductDto> FilteredProductList =>
        SortForProductPage(_products.Where(product =>
                (!_selectedCategoryId.HasValue || product.CategoryId == _selectedCategoryId.Value)
                && ProductMatchesScope(product)
                && ProductMatchesSearch(product)), _sortMode)
            .ToList();

    /// <summary>
    /// Categories of the selected outlet, or every loaded category when no outlet is selected,
    /// ordered by the label shown in the Category select. LoadAsync also uses this list to drop a
    /// category filter that no longer applies.
    /// </summary>
    private List<CategoryDto> ScopedCategories =>
        _categories
            .Where(category => _selectedOutlet is null || category.OutletId == _selectedOutlet.Id)
            .OrderBy(CategoryDisplayName)
            .ToList();

    /// <summary>
    /// Slice of the filtered list for the current page. With page size 10 and index 2 it skips 20
    /// products and takes up to 10.
    /// </summary>
    private List<ProductDto> PagedProducts =>
        FilteredProductList
            .Skip(_pageIndex * _pageSize)
            .Take(_pageSize)
            .ToList();

    /// <summary>
    /// Always at least one page, so an empty list reads Page 1 of 1. Example: 23 filtered products
    /// at 10 per page gives the ceiling of 2.3, which is 3 pages; 0 products gives Math.Max(1, 0) =
    /// 1.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(FilteredProductList.Count / (double)_pageSize));

    /// <summary>
    /// Math.Min keeps the shown page number within the page count even before ClampPage has run
    /// after a filter shrank the list.
    /// </summary>
    private string PageText => $"Page {Math.Min(_pageIndex + 1, TotalPages)} of {TotalPages}";

    /// <summary>
    /// Super admins with a client see the client and outlet names joined; other users see only the
    /// outlet name. Without an outlet the prompt text is shown.
    /// </summary>
    private string SelectedScopeLabel =>
        _selectedOutlet is null
            ? "Choose outlet"
            : _isSuperAdmin && _selectedClient is not null
                ? $"{_selectedClient.Name} / {_selectedOutlet.Name}"
                : _selectedOutlet.Name;

    private string PageRangeText
    {
        get
        {
            var totalProducts = FilteredProductList.Count;
            if (totalProducts == 0)
            {
                return "No products to show";
            }

            // Worked example: index 2, size 10 and 23 products give first 21 and last Math.Min(30,
            // 23) = 23, so the text reads Showing 21-23 of 23 products.
            var firstIndex = (_pageIndex * _pageSize) + 1;
            var lastIndex = Math.Min(firstIndex + _pageSize - 1, totalProducts);
            return $"Showing {firstIndex}-{lastIndex} of {totalProducts} products";
        }
    }

    /// <summary>
    /// Builds the whole page with RenderTreeBuilder. The sequence numbers are fixed literals so
    /// Blazor's diff can match each frame with the same frame in the previous render. A new frame
    /// needs its own constant number, unique within its builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "products-page-shell");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            // Always rendered. The alert receives _errorMessage, which LoadSelectorsAsync and
            // LoadAsync set from the first failing API result.
            content.OpenComponent<ApiUnavailableAlert>(4);
            content.AddComponentParameter(5, "Message", _errorMessage);
            content.CloseComponent();

            // Shown only while OpenEditorAsync or OpenBulkImportAsync is posting. Those methods
            // call StateHasChanged right after setting the flag so the overlay appears before the
            // request goes out.
            if (_isSavingProduct)
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "product-save-overlay");
                content.AddAttribute(8, "role", "status");
                content.AddAttribute(9, "aria-live", "polite");
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "product-save-spinner");
                content.OpenComponent<MudProgressCircular>(14);
                content.AddComponentParameter(15, "Indeterminate", true);
                content.AddComponentParameter(16, "Size", Size.Medium);
                content.AddComponentParameter(17, "Color", Color.Primary);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(19, "<div><strong>Saving catalog</strong>\n                <span>Updating the selected outlet catalog and refreshing the product list.</span></div>");
                content.CloseElement();
            }

            content.OpenElement(20, "div");
            content.AddAttribute(21, "class", "products-content-frame");

            content.OpenElement(23, "div");
            content.AddAttribute(24, "class", "products-page-header products-hero-v2");
            content.OpenElement(26, "div");
            content.AddMarkupContent(28, "<span class=\"products-hero-kicker-v2\">Catalog Control</span>");
            content.OpenComponent<MudText>(29);
            content.AddComponentParameter(30, "Typo", Typo.h4);
            content.AddComponentParameter(31, "Class", "products-hero-title-v2");
            content.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, "Products")));
            content.CloseComponent();
            content.OpenComponent<MudText>(35);
            content.AddComponentParameter(36, "Typo", Typo.body1);
            content.AddComponentParameter(37, "Class", "mud-secondary-text products-hero-subtitle-v2");
            content.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Manage catalog, pricing, barcode, and reorder thresholds.")));
            content.CloseComponent();
            content.CloseElement();

            // Header metrics count the full loaded list, not the filtered one. They show the
            // products, the categories in the outlet scope, the active variants summed over all
            // products, and the products tracked either themselves or through any active variant.
            content.OpenElement(41, "div");
            content.AddAttribute(42, "class", "products-hero-metrics-v2");
            content.OpenElement(44, "div");
            content.OpenComponent<MudIcon>(46);
            content.AddComponentParameter(47, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>");
            content.CloseComponent();
            content.AddMarkupContent(49, "<small>Products</small>");
            content.OpenElement(50, "strong");
            content.AddContent(52, _products.Count);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(54, "div");
            content.OpenComponent<MudIcon>(56);
            content.AddComponentParameter(57, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>");
            content.CloseComponent();
            content.AddMarkupContent(59, "<small>Categories</small>");
            content.OpenElement(60, "strong");
            content.AddContent(62, ScopedCategories.Count);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(64, "div");
            content.OpenComponent<MudIcon>(66);
            content.AddComponentParameter(67, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
            content.CloseComponent();
            content.AddMarkupContent(69, "<small>Variants</small>");
            content.OpenElement(70, "strong");
            content.AddContent(72, _products.Sum(product => ActiveVariants(product).Count));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(74, "div");
            content.OpenComponent<MudIcon>(76);
            content.AddComponentParameter(77, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1 0-2 .9-2 2v3.01c0 .72.43 1.34 1 1.69V20c0 1.1 1.1 2 2 2h14c.9 0 2-.9 2-2V8.7c.57-.35 1-.97 1-1.69V4c0-1.1-1-2-2-2zm-5 12H9v-2h6v2zm5-7H4V4l16-.02V7z\"/>");
            content.CloseComponent();
            content.AddMarkupContent(79, "<small>Tracked</small>");
            content.OpenElement(80, "strong");
            content.AddContent(82, _products.Count(product => product.TrackStock || ActiveVariants(product).Any(variant => variant.TrackStock)));
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // Back goes to the owner admin screen, Bulk Add opens the import dialog, and Add
            // product opens the editor with an empty model that OpenEditorAsync stamps with the
            // current client.
            content.OpenElement(84, "div");
            content.AddAttribute(85, "class", "products-hero-actions-v2");
            content.OpenComponent<MudButton>(87);
            content.AddComponentParameter(88, "Variant", Variant.Outlined);
            content.AddComponentParameter(89, "Color", Color.Default);
            content.AddComponentParameter(90, "StartIcon", Icons.Material.Filled.ArrowBack);
            content.AddComponentParameter(91, "Class", "products-hero-back-v2");
            content.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToOwnerAdmin));
            content.AddAttribute(93, "ChildContent", (RenderFragment)(text => text.AddContent(94, "Back")));
            content.CloseComponent();
            content.OpenComponent<MudButton>(96);
            content.AddComponentParameter(97, "Variant", Variant.Outlined);
            content.AddComponentParameter(98, "Color", Color.Primary);
            content.AddComponentParameter(99, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>");
            content.AddComponentParameter(100, "Class", "products-hero-back-v2");
            content.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBulkImportAsync));
            content.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, "Bulk Add")));
            content.CloseComponent();
            content.OpenComponent<MudButton>(105);
            content.AddComponentParameter(106, "Variant", Variant.Filled);
            content.AddComponentParameter(107, "Color", Color.Primary);
            content.AddComponentParameter(108, "StartIcon", Icons.Material.Filled.Add);
            content.AddComponentParameter(109, "Class", "products-hero-add-v2");
            content.AddComponentParameter(110, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(new ProductUpsertDto())));
            content.AddAttribute(111, "ChildContent", (RenderFragment)(text => text.AddContent(112, "Add product")));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            content.OpenComponent<MudPaper>(114);
            content.AddComponentParameter(115, "Class", "product-filter-card");
            content.AddComponentParameter(116, "Elevation", 0);
            content.AddAttribute(117, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(118, "div");
                paper.AddAttribute(119, "class", "product-filter-head");
                paper.OpenElement(121, "div");
                paper.AddMarkupContent(123, "<span>Catalog scope</span>");
                paper.OpenElement(124, "strong");
                paper.AddContent(126, SelectedScopeLabel);
                paper.CloseElement();
                paper.CloseElement();
                paper.OpenComponent<MudButton>(128);
                paper.AddComponentParameter(129, "Variant", Variant.Filled);
                paper.AddComponentParameter(130, "Color", Color.Primary);
                paper.AddComponentParameter(131, "StartIcon", Icons.Material.Filled.Refresh);
                // Reload is disabled while a load or save is running, so this button cannot start
                // a second LoadAsync over a running one.
                paper.AddComponentParameter(132, "Disabled", _isLoadingCatalog);
                paper.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                paper.AddAttribute(134, "ChildContent", (RenderFragment)(text => text.AddContent(135, "Reload")));
                paper.CloseComponent();
                paper.CloseElement();

                paper.OpenElement(137, "div");
                paper.AddAttribute(138, "class", "product-scope-row");
                // Only super admins get the client picker. Other users have no selected client and
                // choose only among the outlets returned for them.
                if (_isSuperAdmin)
                {
                    paper.OpenElement(140, "div");
                    paper.AddAttribute(141, "class", "product-filter-field product-filter-field-scope");
                    paper.OpenComponent<MudAutocomplete<ClientTenantDto>>(143);
                    paper.AddComponentParameter(144, "Value", _selectedClient);
                    paper.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<ClientTenantDto>(this, OnClientChangedAsync));
                    paper.AddComponentParameter(146, "Label", "Client");
                    paper.AddComponentParameter(147, "Placeholder", "Search client");
                    // Both the search and the label function work in memory on already loaded
                    // data. With MinCharacters 0 and OpenOnFocus, focusing the box lists clients
                    // at once, and FormatClientLabel supplies the text shown for the selected
                    // value.
                    paper.AddComponentParameter(148, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ClientTenantDto>>>(SearchClientsAsync));
                    paper.AddComponentParameter(149, "ToStringFunc", new Func<ClientTenantDto?, string>(FormatClientLabel));
                    paper.AddComponentParameter(150, "Clearable", true);
                    paper.AddComponentParameter(151, "MinCharacters", 0);
                    paper.AddComponentParameter(152, "MaxItems", 50);
                    paper.AddComponentParameter(153, "OpenOnFocus", true);
                    paper.AddComponentParameter(154, "SelectOnActivation", true);
                    paper.AddComponentParameter(155, "ResetValueOnEmptyText", false);
                    paper.AddComponentParameter(156, "Strict", false);
                    paper.AddComponentParameter(157, "CoerceText", false);
                    paper.AddComponentParameter(158, "Adornment", Adornment.Start);
                    paper.AddComponentParameter(159, "AdornmentIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M17,11V3H7v4H3v14h8v-4h2v4h8V11H17z M7,19H5v-2h2V19z M7,15H5v-2h2V15z M7,11H5V9h2V11z M11,15H9v-2h2V15z M11,11H9V9h2 V11z M11,7H9V5h2V7z M15,15h-2v-2h2V15z M15,11h-2V9h2V11z M15,7h-2V5h2V7z M19,19h-2v-2h2V19z M19,15h-2v-2h2V15z\"/></g>");
                    paper.CloseComponent();
                    paper.CloseElement();
                }

                paper.OpenElement(160, "div");
                paper.AddAttribute(161, "class", "product-filter-field product-filter-field-scope");
                // The outlet picker cannot be cleared, so once an outlet is chosen one stays
                // selected, unless no outlets were loaded. Choosing an outlet runs
                // OnOutletChangedAsync, which reloads the catalog.
                paper.OpenComponent<MudAutocomplete<OutletDto>>(163);
                paper.AddComponentParameter(164, "Value", _selectedOutlet);
                paper.AddComponentParameter(165, "ValueChanged", EventCallback.Factory.Create<OutletDto>(this, OnOutletChangedAsync));
                paper.AddComponentParameter(166, "Label", "Outlet");
                paper.AddComponentParameter(167, "Placeholder", "Search outlet");
                paper.AddComponentParameter(168, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<OutletDto>>>(SearchOutletsAsync));
                paper.AddComponentParameter(169, "ToStringFunc", new Func<OutletDto?, string>(FormatOutletLabel));
                paper.AddComponentParameter(170, "Clearable", false);
                paper.AddComponentParameter(171, "MinCharacters", 0);
                paper.AddComponentParameter(172, "MaxItems", 50);
                paper.AddComponentParameter(173, "OpenOnFocus", true);
                paper.AddComponentParameter(174, "SelectOnActivation", true);
                paper.AddComponentParameter(175, "ResetValueOnEmptyText", false);
                paper.AddComponentParameter(176, "Strict", false);
                paper.AddComponentParameter(177, "CoerceText", false);
                paper.AddComponentParameter(178, "Adornment", Adornment.Start);
                paper.AddComponentParameter(179, "AdornmentIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>");
                paper.CloseComponent();
                paper.CloseElement();

                paper.OpenElement(181, "div");
                paper.AddAttribute(182, "class", "product-filter-field product-filter-search");
                paper.OpenComponent<MudTextField<string>>(184);
                paper.AddComponentParameter(185, "Value", SearchText);
                // Writes through SearchText, so each change resets the list to the first page.
                paper.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchText = value));
                paper.AddComponentParameter(187, "Placeholder", "Search by product name, barcode, or variant");
                paper.AddComponentParameter(188, "Adornment", Adornment.Start);
                paper.AddComponentParameter(189, "AdornmentIcon", Icons.Material.Filled.Search);
                paper.AddComponentParameter(190, "Immediate", true);
                paper.CloseComponent();
                paper.CloseElement();
                paper.CloseElement();

                paper.OpenElement(192, "div");
                paper.AddAttribute(193, "class", "product-filter-row");

                paper.OpenElement(195, "div");
                paper.AddAttribute(196, "class", "product-filter-field");
                paper.OpenComponent<MudSelect<int?>>(198);
                paper.AddComponentParameter(199, "Value", SelectedCategoryId);
                paper.AddComponentParameter(200, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => SelectedCategoryId = value));
                paper.AddComponentParameter(201, "Label", "Category");
                paper.AddComponentParameter(202, "Clearable", true);
                // Options come from ScopedCategories, so only categories of the selected outlet
                // are listed, each labelled with its parent path.
                paper.AddAttribute(203, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var category in ScopedCategories)
                    {
                        items.OpenComponent<MudSelectItem<int?>>(204);
                        items.AddComponentParameter(205, "Value", category.Id);
                        items.AddAttribute(206, "ChildContent", (RenderFragment)(item => item.AddContent(207, CategoryDisplayName(category))));
                        items.CloseComponent();
                    }
                }));
                paper.CloseComponent();
                paper.CloseElement();

                paper.OpenElement(209, "div");
                paper.AddAttribute(210, "class", "product-filter-field");
                paper.OpenComponent<MudSelect<string>>(212);
                paper.AddComponentParameter(213, "Value", ProductScope);
                paper.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProductScope = value));
                paper.AddComponentParameter(215, "Label", "View");
                paper.AddAttribute(216, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var option in _scopeOptions)
                    {
                        items.OpenComponent<MudSelectItem<string>>(217);
                        items.AddComponentParameter(218, "Value", option.Value);
                        items.AddAttribute(219, "ChildContent", (RenderFragment)(item => item.AddContent(220, option.Label)));
                        items.CloseComponent();
                    }
                }));
                paper.CloseComponent();
                paper.CloseElement();

                paper.OpenElement(222, "div");
                paper.AddAttribute(223, "class", "product-filter-field");
                paper.OpenComponent<MudSelect<string>>(225);
                paper.AddComponentParameter(226, "Value", SortMode);
                paper.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SortMode = value));
                paper.AddComponentParameter(228, "Label", "Sort by");
                paper.AddAttribute(229, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var option in _sortOptions)
                    {
                        items.OpenComponent<MudSelectItem<string>>(230);
                        items.AddComponentParameter(231, "Value", option.Value);
                        items.AddAttribute(232, "ChildContent", (RenderFragment)(item => item.AddContent(233, option.Label)));
                        items.CloseComponent();
                    }
                }));
                paper.CloseComponent();
                paper.CloseElement();

                paper.OpenElement(235, "div");
                paper.AddAttribute(236, "class", "product-filter-field product-filter-rows");
                paper.OpenComponent<MudSelect<int>>(238);
                paper.AddComponentParameter(239, "Value", PageSize);
                paper.AddComponentParameter(240, "ValueChanged", EventCallback.Factory.Create<int>(this, value => PageSize = value));
                paper.AddComponentParameter(241, "Label", "Rows");
                paper.AddAttribute(242, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var size in _pageSizeOptions)
                    {
                        items.OpenComponent<MudSelectItem<int>>(243);
                        items.AddComponentParameter(244, "Value", size);
                        items.AddAttribute(245, "ChildContent", (RenderFragment)(item => item.AddContent(246, size)));
                        items.CloseComponent();
                    }
                }));
                paper.CloseComponent();
                paper.CloseElement();
                paper.CloseElement();
            }));
            content.CloseComponent();

            // The insight strip mixes totals. Total products and Quick items count the whole
            // loaded list; Shown after filters, Active variants and Stock tracked count the
            // filtered list across all pages.
            content.OpenElement(248, "div");
            content.AddAttribute(249, "class", "product-list-insights");
            content.OpenElement(251, "div");
            content.AddMarkupContent(253, "<span>Total products</span>");
            content.OpenElement(254, "strong");
            content.AddContent(256, _products.Count);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(258, "div");
            content.AddMarkupContent(260, "<span>Shown after filters</span>");
            content.OpenElement(261, "strong");
            content.AddContent(263, FilteredProductList.Count);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(265, "div");
            content.AddMarkupContent(267, "<span>Active variants</span>");
            content.OpenElement(268, "strong");
            content.AddContent(270, FilteredProductList.Sum(product => ActiveVariants(product).Count));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(272, "div");
            content.AddMarkupContent(274, "<span>Quick items</span>");
            content.OpenElement(275, "strong");
            content.AddContent(277, _products.Count(product => product.IsQuickItem));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(279, "div");
            content.AddMarkupContent(281, "<span>Stock tracked</span>");
            content.OpenElement(282, "strong");
            content.AddContent(284, FilteredProductList.Count(product => product.TrackStock || ActiveVariants(product).Any(variant => variant.TrackStock)));
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            content.OpenComponent<MudPaper>(286);
            content.AddComponentParameter(287, "Class", "pa-0 overflow-hidden product-master-card");
            content.AddAttribute(288, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(289, "div");
                paper.AddAttribute(290, "class", "product-list-toolbar");
                paper.OpenElement(292, "div");
                paper.AddMarkupContent(294, "<strong>Catalog list</strong>");
                paper.OpenElement(295, "span");
                // The same range text is repeated in the footer, so both places change with
                // filters and paging.
                paper.AddContent(297, PageRangeText);
                paper.CloseElement();
                paper.CloseElement();
                paper.OpenElement(299, "div");
                paper.AddAttribute(300, "class", "product-pager-actions");
                paper.OpenComponent<MudIconButton>(302);
                paper.AddComponentParameter(303, "Icon", Icons.Material.Filled.FirstPage);
                paper.AddComponentParameter(304, "Size", Size.Small);
                // First and previous are disabled on page 0, next and last on the final page, and
                // all four while loading. The handlers also check the range themselves.
                paper.AddComponentParameter(305, "Disabled", _isLoadingCatalog || _pageIndex == 0);
                paper.AddComponentParameter(306, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FirstPage));
                paper.CloseComponent();
                paper.OpenComponent<MudIconButton>(308);
                paper.AddComponentParameter(309, "Icon", Icons.Material.Filled.ChevronLeft);
                paper.AddComponentParameter(310, "Size", Size.Small);
                paper.AddComponentParameter(311, "Disabled", _isLoadingCatalog || _pageIndex == 0);
                paper.AddComponentParameter(312, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                paper.CloseComponent();
                paper.OpenElement(314, "span");
                paper.AddContent(316, PageText);
                paper.CloseElement();
                paper.OpenComponent<MudIconButton>(318);
                paper.AddComponentParameter(319, "Icon", Icons.Material.Filled.ChevronRight);
                paper.AddComponentParameter(320, "Size", Size.Small);
                paper.AddComponentParameter(321, "Disabled", _isLoadingCatalog || _pageIndex >= TotalPages - 1);
                paper.AddComponentParameter(322, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                paper.CloseComponent();
                paper.OpenComponent<MudIconButton>(324);
                paper.AddComponentParameter(325, "Icon", Icons.Material.Filled.LastPage);
                paper.AddComponentParameter(326, "Size", Size.Small);
                paper.AddComponentParameter(327, "Disabled", _isLoadingCatalog || _pageIndex >= TotalPages - 1);
                paper.AddComponentParameter(328, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LastPage));
                paper.CloseComponent();
                paper.CloseElement();
                paper.CloseElement();

                paper.OpenElement(330, "div");
                paper.AddAttribute(331, "class", "product-list-table");
                paper.AddMarkupContent(333, "<div class=\"product-list-head\"><span>Name</span>\n                <span>Barcode</span>\n                <span>Category</span>\n                <span>Price</span>\n                <span>Stock</span>\n                <span>Status</span>\n                <span></span></div>");
                // The loader replaces the rows whenever _isLoadingCatalog is true, including
                // during a save, because the save flows raise that flag too.
                if (_isLoadingCatalog)
                {
                    paper.OpenElement(334, "div");
                    paper.AddAttribute(335, "class", "product-list-loader");
                    paper.AddAttribute(336, "role", "status");
                    paper.AddAttribute(337, "aria-live", "polite");
                    paper.OpenElement(339, "div");
                    paper.AddAttribute(340, "class", "product-loader-mark");
                    paper.OpenComponent<MudProgressCircular>(342);
                    paper.AddComponentParameter(343, "Indeterminate", true);
                    paper.AddComponentParameter(344, "Size", Size.Medium);
                    paper.AddComponentParameter(345, "Color", Color.Primary);
                    paper.CloseComponent();
                    paper.CloseElement();
                    paper.AddMarkupContent(347, "<div><strong>Loading catalog list</strong>\n                        <span>Fetching products, variants, barcodes, pricing, and stock status.</span></div>");
                    paper.CloseElement();
                }
                else if (PagedProducts.Count == 0)
                {
                    // Empty state for a finished load whose current page has no products, whether
                    // the catalog is empty or the filters exclude everything.
                    paper.OpenElement(348, "div");
                    paper.AddAttribute(349, "class", "product-list-empty");
                    paper.OpenComponent<MudIcon>(351);
                    paper.AddComponentParameter(352, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>");
                    paper.CloseComponent();
                    paper.AddMarkupContent(354, "<strong>No products found</strong>");
                    paper.AddMarkupContent(355, "<span>Adjust the search or category filter to see matching catalog items.</span>");
                    paper.CloseElement();
                }

                // Rows render only after loading; with no paged products this loop adds nothing
                // beside the empty state above.
                if (!_isLoadingCatalog)
                {
                    foreach (var product in PagedProducts)
                    {
                        // Each product row is followed by one row per active variant, in the order
                        // ActiveVariants returns: default variant first, then by name.
                        paper.OpenElement(356, "div");
                        paper.AddAttribute(357, "class", ProductRowClass(product));
                        paper.OpenElement(359, "div");
                        paper.AddAttribute(360, "class", "product-name-cell");
                        paper.OpenElement(362, "div");
                        paper.AddAttribute(363, "class", "product-title-line");
                        paper.OpenElement(365, "strong");
                        paper.AddContent(367, product.Name);
                        paper.CloseElement();
                        if (product.IsQuickItem)
                        {
                            paper.OpenElement(368, "span");
                            paper.AddAttribute(369, "class", "quick-item-badge");
                            paper.OpenComponent<MudIcon>(371);
                            paper.AddComponentParameter(372, "Icon", "<path d=\"M11 21h-1l1-7H7.5c-.58 0-.57-.32-.38-.66.19-.34.05-.08.07-.12C8.48 10.94 10.42 7.54 13 3h1l-1 7h3.5c.49 0 .56.33.47.51l-.07.15C12.96 17.55 11 21 11 21z\"/>");
                            paper.AddComponentParameter(373, "Size", Size.Small);
                            paper.CloseComponent();
                            paper.AddContent(374, "Quick item");
                            paper.CloseElement();
                        }

                        // FocusSavedProduct sets _lastSavedProductId after a save or bulk import,
                        // so only that product shows the badge.
                        if (product.Id == _lastSavedProductId)
                        {
                            paper.OpenElement(375, "span");
                            paper.AddAttribute(376, "class", "last-saved-badge");
                            paper.OpenComponent<MudIcon>(378);
                            paper.AddComponentParameter(379, "Icon", Icons.Material.Filled.CheckCircle);
                            paper.AddComponentParameter(380, "Size", Size.Small);
                            paper.CloseComponent();
                            paper.AddContent(381, "Last saved");
                            paper.CloseElement();
                        }
                        paper.CloseElement();

                        // The meta line appears only when a brand or HSN code is present. A
                        // product with only a unit or tax rate shows no meta line, even though
                        // ProductMasterMeta would format those values.
                        if (!string.IsNullOrWhiteSpace(product.BrandName) || !string.IsNullOrWhiteSpace(product.HsnCode))
                        {
                            paper.OpenElement(382, "small");
                            paper.AddContent(384, ProductMasterMeta(product));
                            paper.CloseElement();
                        }

                        if (ActiveVariants(product).Any())
                        {
                            paper.OpenElement(385, "small");
                            paper.AddContent(387, $"{ActiveVariants(product).Count} variants");
                            paper.CloseElement();
                        }
                        paper.CloseElement();

                        paper.OpenElement(389, "span");
                        paper.AddAttribute(390, "class", "barcode-cell");
                        paper.AddContent(392, BarcodeSummary(product.Barcode, product.UniversalBarcode));
                        paper.CloseElement();
                        paper.OpenElement(394, "span");
                        paper.AddContent(396, product.CategoryName);
                        paper.CloseElement();
                        paper.OpenElement(398, "strong");
                        // Shows the product's own price when it has no active variants, otherwise
                        // the price range of its active variants.
                        paper.AddContent(400, ProductPriceText(product));
                        paper.CloseElement();
                        paper.OpenElement(402, "span");
                        paper.AddContent(404, StockBadge(product));
                        paper.CloseElement();
                        paper.OpenElement(406, "span");
                        paper.AddContent(408, StatusBadge(product.IsActive));
                        paper.CloseElement();
                        paper.OpenElement(410, "span");
                        paper.AddAttribute(411, "class", "product-actions");
                        paper.OpenComponent<MudIconButton>(413);
                        paper.AddComponentParameter(414, "Icon", Icons.Material.Filled.Edit);
                        paper.AddComponentParameter(415, "Color", Color.Primary);
                        paper.AddComponentParameter(416, "Size", Size.Small);
                        // Edit builds a fresh upsert model from this row's product, so dialog
                        // edits do not touch the displayed list until the reload.
                        paper.AddComponentParameter(417, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(ToUpsertModel(product))));
                        paper.CloseComponent();
                        paper.OpenComponent<MudIconButton>(419);
                        paper.AddComponentParameter(420, "Icon", Icons.Material.Filled.Delete);
                        paper.AddComponentParameter(421, "Color", Color.Error);
                        paper.AddComponentParameter(422, "Size", Size.Small);
                        // Only the id is passed; DeleteAsync looks the product up again in
                        // _products to build the confirmation text.
                        paper.AddComponentParameter(423, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(product.Id)));
                        paper.CloseComponent();
                        paper.CloseElement();
                        paper.CloseElement();

                        // Variant rows reuse the parent's category and open the parent product's
                        // editor. They have no delete button, and inactive variants get no row.
                        foreach (var variant in ActiveVariants(product))
                        {
                            paper.OpenElement(424, "div");
                            paper.AddAttribute(425, "class", "product-list-row variant-row");
                            paper.OpenElement(427, "div");
                            paper.AddAttribute(428, "class", "product-name-cell");
                            paper.AddMarkupContent(430, "<span class=\"variant-indent\">Variant</span>");
                            paper.OpenElement(431, "strong");
                            paper.AddContent(433, product.Name + " - " + variant.Name);
                            paper.CloseElement();
                            paper.CloseElement();
                            paper.OpenElement(435, "span");
                            paper.AddAttribute(436, "class", "barcode-cell");
                            paper.AddContent(438, BarcodeSummary(variant.Barcode, variant.UniversalBarcode));
                            paper.CloseElement();
                            paper.OpenElement(440, "span");
                            paper.AddContent(442, product.CategoryName);
                            paper.CloseElement();
                            paper.OpenElement(444, "strong");
                            paper.AddContent(446, CurrencyDisplay.Format(variant.SellingPrice));
                            paper.CloseElement();
                            paper.OpenElement(448, "span");
                            paper.AddContent(450, StockBadge(variant));
                            paper.CloseElement();
                            paper.OpenElement(452, "span");
                            paper.AddContent(454, StatusBadge(variant.IsActive));
                            paper.CloseElement();
                            paper.OpenElement(456, "span");
                            paper.AddAttribute(457, "class", "product-actions");
                            paper.OpenComponent<MudIconButton>(459);
                            paper.AddComponentParameter(460, "Icon", Icons.Material.Filled.Edit);
                            paper.AddComponentParameter(461, "Color", Color.Primary);
                            paper.AddComponentParameter(462, "Size", Size.Small);
                            paper.AddComponentParameter(463, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(ToUpsertModel(product))));
                            paper.CloseComponent();
                            paper.CloseElement();
                            paper.CloseElement();
                        }
                    }
                }
                paper.CloseElement();

                paper.OpenElement(465, "div");
                paper.AddAttribute(466, "class", "product-list-footer");
                paper.OpenElement(468, "span");
                paper.AddContent(470, PageRangeText);
                paper.CloseElement();
                paper.OpenElement(472, "div");
                paper.AddAttribute(473, "class", "product-pager-actions");
                paper.OpenComponent<MudButton>(475);
                paper.AddComponentParameter(476, "Variant", Variant.Outlined);
                paper.AddComponentParameter(477, "Size", Size.Small);
                paper.AddComponentParameter(478, "Disabled", _isLoadingCatalog || _pageIndex == 0);
                paper.AddComponentParameter(479, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                paper.AddAttribute(480, "ChildContent", (RenderFragment)(text => text.AddContent(481, "Previous")));
                paper.CloseComponent();
                paper.OpenElement(483, "span");
                paper.AddContent(485, PageText);
                paper.CloseElement();
                paper.OpenComponent<MudButton>(487);
                paper.AddComponentParameter(488, "Variant", Variant.Outlined);
                paper.AddComponentParameter(489, "Size", Size.Small);
                paper.AddComponentParameter(490, "Disabled", _isLoadingCatalog || _pageIndex >= TotalPages - 1);
                paper.AddComponentParameter(491, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                paper.AddAttribute(492, "ChildContent", (RenderFragment)(text => text.AddContent(493, "Next")));
                paper.CloseComponent();
                paper.CloseElement();
                paper.CloseElement();
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Order matters here. The permission check runs first and redirects before anything loads, and
    /// currency settings load before any price is formatted. Selectors load before LoadAsync
    /// because LoadAsync reads the selected client and outlet.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthenticationStateTask!;
        if (!CanManageProducts(authState.User))
        {
            // replace: true replaces the current history entry, so going back does not return to
            // this page.
            NavigationManager.NavigateTo("/", forceLoad: false, replace: true);
            return;
        }
        _isSuperAdmin = IsSuperAdmin(authState.User);
        // Only non-super-admins read the workspace experience; a missing profile code keeps the
        // general retail default.
        if (!_isSuperAdmin)
        {
            var experience = await WorkspaceApiClient.GetExperienceAsync();
            _workspaceBusinessProfileCode = experience.Data?.BusinessProfileCode ?? "GENERAL_RETAIL";
        }
        // Awaited before the catalog loads so the price cells and variant prices render in the
        // loaded currency format.
        await CurrencyDisplay.LoadAsync();
        await LoadSelectorsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Loads active outlets and, for super admins, active clients, then picks the initial scope.
    /// The outlet call's error takes precedence, and the client call's error is used only if there
    /// is none. OnInitializedAsync then calls LoadAsync, which reassigns _errorMessage from the
    /// catalog calls.
    /// </summary>
    private async Task LoadSelectorsAsync()
    {
        var outletsResult = await OwnerAdminApiClient.GetOutletsAsync();
        _errorMessage = outletsResult.ErrorMessage;
        _allOutlets = (outletsResult.Data ?? new List<OutletDto>())
            .Where(outlet => outlet.IsActive)
            .OrderBy(outlet => outlet.Name)
            .ToList();

        if (_isSuperAdmin)
        {
            var clientsResult = await OwnerAdminApiClient.GetClientsAsync();
            _errorMessage ??= clientsResult.ErrorMessage;
            _clients = (clientsResult.Data ?? new List<ClientTenantDto>())
                .Where(client => client.IsActive)
                .OrderBy(client => client.Name)
                .ToList();
            // A positive clientId query selects that client, or null if it is not among the active
            // clients; without one, the first client by name is chosen. A null client makes
            // ApplyClientScope list every active outlet.
            _selectedClient = ClientId is > 0
                ? _clients.FirstOrDefault(client => client.Id == ClientId.Value)
                : _clients.FirstOrDefault();
        }
        else
        {
            _clients = new List<ClientTenantDto>();
            _selectedClient = null;
        }

        // On first load _selectedOutlet is null, so ApplyClientScope falls through to the first
        // outlet in the scoped list.
        ApplyClientScope(_selectedClient, _selectedOutlet?.Id);
    }

    /// <summary>
    /// Reloads all catalog data for the current scope. The five calls run one after another, and
    /// the first non-null error in call order is shown. Each list falls back to empty so the page
    /// renders whatever succeeded. The finally block clears the loading flag even when a call
    /// throws.
    /// </summary>
    private async Task LoadAsync()
    {
        _isLoadingCatalog = true;
        try
        {
            // Non-super-admins have no selected client, so the clientId query value is sent
            // instead; it may be null.
            var effectiveClientId = _selectedClient?.Id ?? ClientId;
            var effectiveOutletId = _selectedOutlet?.Id;
            var categoriesResult = await CategoriesApiClient.GetAllAsync(effectiveClientId);
            var productsResult = await ProductsApiClient.GetAllAsync(null, null, effectiveClientId, effectiveOutletId);
            // Variant names and units take no scope argument. Categories and tax rules are scoped
            // by client; products are scoped by both client and outlet.
            var variantsResult = await ProductsApiClient.GetVariantNamesAsync();
            var uomsResult = await ProductsApiClient.GetUomsAsync();
            var taxRulesResult = await OwnerAdminApiClient.GetTaxRulesAsync(effectiveClientId);

            _errorMessage = categoriesResult.ErrorMessage
                ?? productsResult.ErrorMessage
                ?? variantsResult.ErrorMessage
                ?? uomsResult.ErrorMessage
                ?? taxRulesResult.ErrorMessage;
            _categories = categoriesResult.Data ?? new List<CategoryDto>();
            _products = productsResult.Data ?? new List<ProductDto>();
            _variantNames = variantsResult.Data ?? new List<ProductVariantNameDto>();
            _uoms = uomsResult.Data ?? new List<ProductUomDto>();
            _taxRules = taxRulesResult.Data ?? new List<TaxRuleDto>();
            // A category filter from the previous scope is cleared when the new outlet's
            // categories no longer contain it, so the list is not filtered by a category missing
            // from the select.
            if (_selectedCategoryId.HasValue
                && ScopedCategories.All(category => category.Id != _selectedCategoryId.Value))
            {
                _selectedCategoryId = null;
            }
            // Clamped after the data changes, because the filtered count and so TotalPages may
            // have shrunk. For example, index 4 with only 2 pages becomes 1.
            ClampPage();
        }
        finally
        {
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// Shared by Add product and Edit: model is either a new empty upsert or a copy from
    /// ToUpsertModel. The client tenant is stamped onto it before the dialog opens. A confirmed
    /// result is saved, highlighted, and followed by a catalog reload.
    /// </summary>
    private async Task OpenEditorAsync(ProductUpsertDto model)
    {
        if (_selectedOutlet is null)
        {
            Snackbar.Add("Select an outlet before creating products.", Severity.Warning);
            return;
        }

        // Tenant precedence is the selected client's id, then the selected outlet's tenant id. If
        // neither is positive, the model keeps what it already had, such as the product's own
        // tenant or the clientId query value.
        if (_selectedClient?.Id is > 0)
        {
            model.ClientTenantId = _selectedClient.Id;
        }
        else if (_selectedOutlet.ClientTenantId is > 0)
        {
            model.ClientTenantId = _selectedOutlet.ClientTenantId.Value;
        }

        // Super admins get every active outlet as editor choices; other users get only the scoped
        // list. The business profile comes from the selected client when there is one.
        var parameters = new DialogParameters
        {
            ["Model"] = model,
            ["Categories"] = _categories,
            ["ClientOptions"] = _clients,
            ["OutletOptions"] = _isSuperAdmin ? _allOutlets : _outlets,
            ["SelectedOutletId"] = _selectedOutlet.Id,
            ["IsSuperAdmin"] = _isSuperAdmin,
            ["VariantNames"] = _variantNames.Select(name => name.Name).ToList(),
            ["Uoms"] = _uoms,
            ["TaxRules"] = _taxRules,
            ["BusinessProfileCode"] = _selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode
        };
        // The close button, backdrop click and Escape are all turned off, so the dialog closes
        // only through its own actions.
        var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true, CloseButton = false, BackdropClick = false, CloseOnEscapeKey = false };
        var dialog = await DialogService.ShowAsync<ProductEditDialog>(string.Empty, parameters, options);
        var result = await dialog.Result;

        // Any result that is not a ProductUpsertDto, or a cancel, leaves the catalog untouched.
        if (result?.Data is not ProductUpsertDto vm || result.Canceled)
        {
            return;
        }

        try
        {
            // Both flags go up and StateHasChanged renders at once, so the overlay and loader
            // appear before the save request starts.
            _isSavingProduct = true;
            _isLoadingCatalog = true;
            StateHasChanged();

            // Repeats the tenant fallback for a returned model without a positive tenant, using
            // the selected outlet's tenant, which may itself be null.
            if (vm.ClientTenantId is null or <= 0)
            {
                vm.ClientTenantId = _selectedOutlet.ClientTenantId;
            }
            var saveResult = await ProductsApiClient.SaveAndReturnAsync(vm);
            if (!saveResult.IsSuccess)
            {
                Snackbar.Add(saveResult.ErrorMessage ?? "Unable to save product.", Severity.Error);
                // Returning here still runs the finally block, so the overlay clears after a
                // failed save.
                return;
            }

            Snackbar.Add("Product saved successfully.", Severity.Success);
            // FocusSavedProduct runs before LoadAsync, so the reload already uses the saved
            // product's outlet and client and the cleared filters.
            FocusSavedProduct(saveResult.Data);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            // Only unreachable-API failures become a snackbar here; other exceptions propagate to
            // the caller after the finally block runs.
            Snackbar.Add("Unable to save product because the POS API is not reachable.", Severity.Warning);
        }
        finally
        {
            // LoadAsync also resets _isLoadingCatalog; this block covers the paths where the
            // reload never ran.
            _isSavingProduct = false;
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// Opens the bulk import dialog for the selected outlet. On a confirmed request it posts the
    /// request, highlights the last created product, reloads, and then reports created and failed
    /// rows.
    /// </summary>
    private async Task OpenBulkImportAsync()
    {
        if (_selectedOutlet is null)
        {
            Snackbar.Add("Select an outlet before bulk adding products.", Severity.Warning);
            return;
        }

        // May be null when no client is selected and the outlet carries no tenant id; the dialog
        // receives the value as is.
        var tenantId = _selectedClient?.Id ?? _selectedOutlet.ClientTenantId;
        var parameters = new DialogParameters
        {
            ["ClientTenantId"] = tenantId,
            ["OutletId"] = _selectedOutlet.Id,
            ["ClientLabel"] = _selectedClient is null ? "Assigned client" : $"{_selectedClient.Name} ({_selectedClient.Code})",
            ["OutletLabel"] = $"{_selectedOutlet.Name} ({_selectedOutlet.Code})",
            ["BusinessProfileCode"] = _selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode,
            ["VariantNames"] = _variantNames.Select(name => name.Name).ToList(),
            ["ClientOptions"] = _clients,
            ["OutletOptions"] = _isSuperAdmin ? _allOutlets : _outlets,
            ["IsSuperAdmin"] = _isSuperAdmin,
            ["Categories"] = _categories,
            ["Uoms"] = _uoms,
            ["TaxRules"] = _taxRules
        };
        // Same lock-down as the editor: the dialog closes only through its own actions, at a wider
        // maximum width.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true,
            CloseButton = false,
            BackdropClick = false,
            CloseOnEscapeKey = false
        };

        var dialog = await DialogService.ShowAsync<ProductBulkImportDialog>("Bulk Add Products", parameters, options);
        var result = await dialog.Result;
        // The dialog builds the ProductBulkImportRequestDto itself; this method only posts it, and
        // any other result ends the flow.
        if (result is null || result.Canceled || result.Data is not ProductBulkImportRequestDto request)
        {
            return;
        }

        try
        {
            _isSavingProduct = true;
            _isLoadingCatalog = true;
            StateHasChanged();

            var apiResult = await ProductsApiClient.BulkImportAsync(request);
            if (!apiResult.IsSuccess || apiResult.Data is null)
            {
                Snackbar.Add(apiResult.ErrorMessage ?? "Unable to bulk import products.", Severity.Error);
                return;
            }

            // Highlights the last row that succeeded with a returned product. If no row did,
            // FocusSavedProduct gets null and leaves filters and scope unchanged.
            var savedProduct = apiResult.Data.Rows
                .LastOrDefault(row => row.Success && row.Product is not null)?.Product;
            FocusSavedProduct(savedProduct);
            // The reload finishes before the summary snackbar appears, so the counts show
            // alongside the refreshed list.
            await LoadAsync();

            // Example: 3 created and 2 failed gives a warning that names each failed row, such as
            // Row 4 and Row 7 with their messages, joined by spaces. With no failures, the success
            // message reports only the created count.
            if (apiResult.Data.FailedCount > 0)
            {
                Snackbar.Add($"{apiResult.Data.CreatedCount} product(s) created. {apiResult.Data.FailedCount} row(s) need correction. {string.Join(" ", apiResult.Data.Rows.Where(row => !row.Success).Select(row => $"Row {row.RowNumber}: {row.Message}"))}", Severity.Warning);
            }
            else
            {
                Snackbar.Add($"{apiResult.Data.CreatedCount} product(s) created successfully.", Severity.Success);
            }
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to bulk import products because the POS API is not reachable.", Severity.Warning);
        }
        finally
        {
            _isSavingProduct = false;
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// Deletes a product after confirmation. The product must be in the currently loaded list; its
    /// name and active variant count shape the confirmation text.
    /// </summary>
    private async Task DeleteAsync(int id)
    {
        var product = _products.FirstOrDefault(item => item.Id == id);
        // If a reload has removed the id since the row was rendered, the user is warned and
        // nothing is sent.
        if (product is null)
        {
            Snackbar.Add("Product not found in the current catalog list.", Severity.Warning);
            return;
        }

        var activeVariantCount = ActiveVariants(product).Count;
        var dialog = await DialogService.ShowAsync<ConfirmActionDialog>("Confirm Delete", new DialogParameters<ConfirmActionDialog>
        {
            { d => d.Title, "Delete product?" },
            { d => d.Message, activeVariantCount > 0
                ? $"Delete {product.Name} and its {activeVariantCount} active variant(s)? This removes the item from catalog, POS lookup, and menu assignment screens." 
                : $"Delete {product.Name}? This removes the item from catalog, POS lookup, and menu assignment screens." },
            { d => d.ConfirmText, "Delete Product" },
            { d => d.CancelText, "Keep Product" },
            { d => d.Icon, Icons.Material.Filled.DeleteForever },
            { d => d.IconColor, Color.Error },
            { d => d.ConfirmColor, Color.Error }
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        // result.Data is not true rejects both a false confirmation and any non-boolean data.
        if (result is null || result.Canceled || result.Data is not true)
        {
            return;
        }

        try
        {
            // Success is assumed once the call returns. Failures surface through the two exception
            // types caught below, and a BusinessRuleException shows its own message as an error.
            await ProductsApiClient.DeleteAsync(id);
            Snackbar.Add("Product deleted.", Severity.Warning);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to delete product because the POS API is not reachable.", Severity.Warning);
        }
        catch (POS.Shared.Exceptions.BusinessRuleException ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Copies a loaded product into a new upsert model for the editor. A blank food type, unit or
    /// GST type gets a default so those dialog fields start with a value, and the tenant falls back
    /// to the clientId query value. Variants are copied including inactive ones, unlike the rows
    /// shown in the list.
    /// </summary>
    private ProductUpsertDto ToUpsertModel(ProductDto product)
    {
        return new ProductUpsertDto
        {
            Id = product.Id,
            ClientTenantId = product.ClientTenantId ?? ClientId,
            Name = product.Name,
            Barcode = product.Barcode,
            UniversalBarcode = product.UniversalBarcode,
            BrandName = product.BrandName,
            CompanyName = product.CompanyName,
            ProductCode = product.ProductCode,
            FoodType = string.IsNullOrWhiteSpace(product.FoodType) ? "Not specified" : product.FoodType,
            KitchenDepartment = product.KitchenDepartment,
            Uom = string.IsNullOrWhiteSpace(product.Uom) ? "Pc" : product.Uom,
            HsnCode = product.HsnCode,
            GstType = string.IsNullOrWhiteSpace(product.GstType) ? "CGST + SGST" : product.GstType,
            CategoryId = product.CategoryId,
            PurchasePrice = product.PurchasePrice,
            SellingPrice = product.SellingPrice,
            WholesalePrice = product.WholesalePrice,
            SpecialPrice = product.SpecialPrice,
            TaxRate = product.TaxRate,
            CessRate = product.CessRate,
            SalesCommissionPercent = product.SalesCommissionPercent,
            TrackStock = product.TrackStock,
            StockQuantity = product.StockQuantity,
            ReorderLevel = product.ReorderLevel,
            ReorderQuantity = product.ReorderQuantity,
            ExpiryAlertDays = product.ExpiryAlertDays,
            TrackingMode = product.TrackingMode,
            WarrantyMonths = product.WarrantyMonths,
            IsQuickItem = product.IsQuickItem,
            IsActive = product.IsActive,
            Variants = product.Variants.Select(variant => new ProductVariantUpsertDto
            {
                Id = variant.Id,
                Name = variant.Name,
                Barcode = variant.Barcode,
                UniversalBarcode = variant.UniversalBarcode,
                PurchasePrice = variant.PurchasePrice,
                SellingPrice = variant.SellingPrice,
                TrackStock = variant.TrackStock,
                StockQuantity = variant.StockQuantity,
                ReorderLevel = variant.ReorderLevel,
                IsDefault = variant.IsDefault,
                IsActive = variant.IsActive
            }).ToList()
        };
    }

    /// <summary>
    /// Example: category Tea under parent Drinks displays as Drinks &gt; Tea, while a top-level
    /// category shows only its name. ScopedCategories sorts by this label, so child categories sort
    /// under their parent's name.
    /// </summary>
    private string CategoryDisplayName(CategoryDto category) =>
        category.ParentCategoryName is null
            ? category.Name
            : $"{category.ParentCategoryName} > {category.Name}";

    /// <summary>
    /// Case-insensitive substring match on the product name, barcode and universal barcode, and on
    /// every variant's name and barcodes, inactive variants included. A blank search matches every
    /// product. Example: searching 12 finds a product whose variant barcode contains 12 even when
    /// the product barcode does not.
    /// </summary>
    private bool ProductMatchesSearch(ProductDto product)
    {
        if (string.IsNullOrWhiteSpace(_search))
        {
            return true;
        }

        return product.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || (!string.IsNullOrWhiteSpace(product.Barcode) && product.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
            || (!string.IsNullOrWhiteSpace(product.UniversalBarcode) && product.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
            || product.Variants.Any(variant =>
                variant.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
                || (!string.IsNullOrWhiteSpace(variant.Barcode) && variant.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
                || (!string.IsNullOrWhiteSpace(variant.UniversalBarcode) && variant.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Quick keeps only quick items and Regular only the rest; All or any other value keeps
    /// everything.
    /// </summary>
    private bool ProductMatchesScope(ProductDto product) =>
        _productScope switch
        {
            ProductScopeMode.Quick => product.IsQuickItem,
            ProductScopeMode.Regular => !product.IsQuickItem,
            _ => true
        };

    private void ResetPage() => _pageIndex = 0;

    /// <summary>
    /// Keeps _pageIndex within 0 to TotalPages - 1. TotalPages is at least 1, so the second check
    /// matters only when the index was already negative.
    /// </summary>
    private void ClampPage()
    {
        if (_pageIndex >= TotalPages)
        {
            _pageIndex = TotalPages - 1;
        }

        if (_pageIndex < 0)
        {
            _pageIndex = 0;
        }
    }

    private void FirstPage() => _pageIndex = 0;

    /// <summary>
    /// These guards match the disabled pager buttons, so a click at either edge leaves the index
    /// unchanged.
    /// </summary>
    private void PreviousPage()
    {
        if (_pageIndex > 0)
        {
            _pageIndex--;
        }
    }

    private void NextPage()
    {
        if (_pageIndex < TotalPages - 1)
        {
            _pageIndex++;
        }
    }

    /// <summary>
    /// TotalPages - 1 is never negative, because TotalPages is at least 1.
    /// </summary>
    private void LastPage() => _pageIndex = TotalPages - 1;

    /// <summary>
    /// Active variants only, default variant first, then by name. The rows, counts, price range and
    /// stock badges all use this list, so an inactive variant affects none of them.
    /// </summary>
    private static List<ProductVariantDto> ActiveVariants(ProductDto product) =>
        product.Variants.Where(variant => variant.IsActive).OrderByDescending(variant => variant.IsDefault).ThenBy(variant => variant.Name).ToList();

    /// <summary>
    /// Example: active variants priced 50 and 80 give "50 - 80" in the configured currency format.
    /// Equal prices give a single amount, and with no active variants the product's own selling
    /// price is used.
    /// </summary>
    private string ProductPriceText(ProductDto product)
    {
        var variants = ActiveVariants(product);
        if (variants.Count == 0)
        {
            return CurrencyDisplay.Format(product.SellingPrice);
        }

        var minPrice = variants.Min(variant => variant.SellingPrice);
        var maxPrice = variants.Max(variant => variant.SellingPrice);
        return minPrice == maxPrice
            ? CurrencyDisplay.Format(minPrice)
            : $"{CurrencyDisplay.Format(minPrice)} - {CurrencyDisplay.Format(maxPrice)}";
    }

    /// <summary>
    /// Joins the non-blank parts with a vertical bar. Example: brand Acme, unit Pc, no HSN code and
    /// tax rate 12.5 with GST type CGST + SGST give Acme | UOM Pc | CGST + SGST 12.5%. The 0.##
    /// format prints 18.00 as 18, and a zero rate adds nothing.
    /// </summary>
    private static string ProductMasterMeta(ProductDto product)
    {
        var parts = new[]
        {
            product.BrandName,
            string.IsNullOrWhiteSpace(product.Uom) ? string.Empty : $"UOM {product.Uom}",
            string.IsNullOrWhiteSpace(product.HsnCode) ? string.Empty : $"HSN {product.HsnCode}",
            product.TaxRate > 0 ? $"{product.GstType} {product.TaxRate:0.##}%" : string.Empty
        };
        return string.Join(" | ", parts.Where(value => !string.IsNullOrWhiteSpace(value)));
    }

    /// <summary>
    /// A blank barcode displays as Auto.
    /// </summary>
    private static string BarcodeText(string barcode) =>
        string.IsNullOrWhiteSpace(barcode) ? "Auto" : barcode;

    /// <summary>
    /// Example: a blank barcode with universal barcode " ABC1 " gives Auto / ABC1; only the
    /// universal barcode is trimmed.
    /// </summary>
    private static string BarcodeSummary(string barcode, string universalBarcode) =>
        string.IsNullOrWhiteSpace(universalBarcode)
            ? BarcodeText(barcode)
            : $"{BarcodeText(barcode)} / {universalBarcode.Trim()}";

    /// <summary>
    /// Adds last-saved to the row class for the most recently saved product, pairing the badge with
    /// row styling.
    /// </summary>
    private string ProductRowClass(ProductDto product) =>
        _lastSavedProductId == product.Id ? "product-list-row product-row last-saved" : "product-list-row product-row";

    /// <summary>
    /// Highlights a saved product and brings it into view. It clears search, category and scope
    /// filters and restores newest-first sort and page 0. It then moves the scope to the product's
    /// outlet when that outlet is among the active outlets. A null product changes nothing.
    /// </summary>
    private void FocusSavedProduct(ProductDto? product)
    {
        if (product is null)
        {
            return;
        }

        _lastSavedProductId = product.Id;
        // Writing the fields directly skips the setters' checks and page resets; every value
        // written here is already a valid option.
        _search = null;
        _selectedCategoryId = null;
        _productScope = ProductScopeMode.All;
        _sortMode = ProductSortMode.Newest;
        _pageIndex = 0;

        if (product.OutletId is > 0)
        {
            var targetOutlet = _allOutlets.FirstOrDefault(outlet => outlet.Id == product.OutletId.Value);
            if (targetOutlet is not null)
            {
                // For super admins the client switches to the outlet's tenant when that client is
                // loaded, otherwise the current client stays. ApplyClientScope then selects the
                // outlet, falling back to the first listed outlet if it is outside the client's
                // list.
                if (_isSuperAdmin && targetOutlet.ClientTenantId is > 0)
                {
                    _selectedClient = _clients.FirstOrDefault(client => client.Id == targetOutlet.ClientTenantId.Value) ?? _selectedClient;
                }

                ApplyClientScope(_selectedClient, targetOutlet.Id);
            }
        }
    }

    /// <summary>
    /// Sets the client and rebuilds the outlet picker list. Non-super-admins, and super admins with
    /// no client, see every active outlet. A positive preferred id picks that outlet if listed;
    /// otherwise the current outlet stays if still listed. Any miss falls back to the first outlet
    /// by name, or null when the list is empty. Example: switching clients drops the old client's
    /// outlet and selects the new client's first outlet.
    /// </summary>
    private void ApplyClientScope(ClientTenantDto? client, int? preferredOutletId = null)
    {
        _selectedClient = client;
        _outlets = _allOutlets
            .Where(outlet => !_isSuperAdmin || _selectedClient is null || outlet.ClientTenantId == _selectedClient.Id)
            .OrderBy(outlet => outlet.Name)
            .ToList();
        _selectedOutlet = preferredOutletId is > 0
            ? _outlets.FirstOrDefault(outlet => outlet.Id == preferredOutletId.Value)
            : _selectedOutlet is not null
                ? _outlets.FirstOrDefault(outlet => outlet.Id == _selectedOutlet.Id)
                : null;
        _selectedOutlet ??= _outlets.FirstOrDefault();
    }

    /// <summary>
    /// Clearing the client passes null, which lists every active outlet. The current outlet is kept
    /// when still listed, and the catalog reloads for the new scope.
    /// </summary>
    private async Task OnClientChangedAsync(ClientTenantDto? client)
    {
        ApplyClientScope(client);
        ResetPage();
        await LoadAsync();
    }

    /// <summary>
    /// When the chosen outlet has a tenant, the client is synced to it if that client is loaded.
    /// For non-super-admins _clients is empty, so the client stays null. ApplyClientScope then
    /// re-selects the same outlet from the rebuilt list. An outlet without a tenant is kept as
    /// chosen, without rescoping.
    /// </summary>
    private async Task OnOutletChangedAsync(OutletDto? outlet)
    {
        _selectedOutlet = outlet;
        if (_selectedOutlet?.ClientTenantId is > 0)
        {
            _selectedClient = _clients.FirstOrDefault(client => client.Id == _selectedOutlet.ClientTenantId.Value) ?? _selectedClient;
            ApplyClientScope(_selectedClient, _selectedOutlet.Id);
        }

        ResetPage();
        await LoadAsync();
    }

    /// <summary>
    /// Filters the loaded clients in memory. When the typed text equals the selected client's
    /// label, which is what the box shows after a selection, the full list is returned so reopening
    /// the dropdown shows every option. Take(50) matches the autocomplete's MaxItems.
    /// </summary>
    private Task<IEnumerable<ClientTenantDto>> SearchClientsAsync(string? value, CancellationToken cancellationToken)
    {
        var options = _clients.AsEnumerable();
        if (!string.IsNullOrWhiteSpace(value)
            && !string.Equals(value, FormatClientLabel(_selectedClient), StringComparison.OrdinalIgnoreCase))
        {
            options = options.Where(client =>
                client.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.ContactName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.OwnerDisplayName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(options.Take(50));
    }

    /// <summary>
    /// Same approach over the scoped outlet list, matching name, code or city.
    /// </summary>
    private Task<IEnumerable<OutletDto>> SearchOutletsAsync(string? value, CancellationToken cancellationToken)
    {
        var options = _outlets.AsEnumerable();
        if (!string.IsNullOrWhiteSpace(value)
            && !string.Equals(value, FormatOutletLabel(_selectedOutlet), StringComparison.OrdinalIgnoreCase))
        {
            options = options.Where(outlet =>
                outlet.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(options.Take(50));
    }

    /// <summary>
    /// Formats as Name (Code); SearchClientsAsync compares typed text against this same label to
    /// detect an unchanged selection.
    /// </summary>
    private static string FormatClientLabel(ClientTenantDto? client) =>
        client is null ? string.Empty : $"{client.Name} ({client.Code})";

    private static string FormatOutletLabel(OutletDto? outlet) =>
        outlet is null ? string.Empty : $"{outlet.Name} ({outlet.Code})";

    /// <summary>
    /// A product with active variants shows a variant-count chip here, and stock appears on each
    /// variant row instead. Without variants, a tracked product is Warning at or below its reorder
    /// level (quantity 5 with level 5 is Warning) and Success above it. An untracked product shows
    /// Not tracked in Info.
    /// </summary>
    private RenderFragment StockBadge(ProductDto product) => builder =>
    {
        var variants = ActiveVariants(product);
        if (variants.Count > 0)
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, nameof(MudChip<string>.Color), Color.Secondary);
            builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Outlined);
            builder.AddAttribute(3, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
            {
                chipBuilder.AddContent(0, $"{variants.Count} variants");
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudChip<string>>(0);
        builder.AddAttribute(1, nameof(MudChip<string>.Color), product.TrackStock
            ? product.StockQuantity <= product.ReorderLevel ? Color.Warning : Color.Success
            : Color.Info);
        builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Outlined);
        builder.AddAttribute(3, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
        {
            chipBuilder.AddContent(0, product.TrackStock ? product.StockQuantity.ToString() : "Not tracked");
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Same thresholds as the product chip, at small size for variant rows.
    /// </summary>
    private RenderFragment StockBadge(ProductVariantDto variant) => builder =>
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddAttribute(1, nameof(MudChip<string>.Color), variant.TrackStock
            ? variant.StockQuantity <= variant.ReorderLevel ? Color.Warning : Color.Success
            : Color.Info);
        builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Outlined);
        builder.AddAttribute(3, nameof(MudChip<string>.Size), Size.Small);
        builder.AddAttribute(4, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
        {
            chipBuilder.AddContent(0, variant.TrackStock ? variant.StockQuantity.ToString() : "Not tracked");
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Active shows a filled success chip and inactive a default-colored one; product and variant
    /// rows both use it.
    /// </summary>
    private RenderFragment StatusBadge(bool isActive) => builder =>
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddAttribute(1, nameof(MudChip<string>.Color), isActive ? Color.Success : Color.Default);
        builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Filled);
        builder.AddAttribute(3, nameof(MudChip<string>.Size), Size.Small);
        builder.AddAttribute(4, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
        {
            chipBuilder.AddContent(0, isActive ? "Active" : "Inactive");
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Returns to the clients section for the same client when a positive clientId was supplied,
    /// otherwise to the menus section.
    /// </summary>
    private void BackToOwnerAdmin()
    {
        var target = ClientId is > 0
            ? $"/owner-admin?section=clients&clientId={ClientId.Value}"
            : "/owner-admin?section=menus";
        NavigationManager.NavigateTo(target, forceLoad: false);
    }

    /// <summary>
    /// Grants access to super admins, the OWNER role, or a permission claim for product management
    /// or general master management.
    /// </summary>
    private static bool CanManageProducts(ClaimsPrincipal user) =>
        IsSuperAdmin(user)
        || user.IsInRole("OWNER")
        || HasPermission(user, "masters.products.manage")
        || HasPermission(user, "masters.manage");

    /// <summary>
    /// Super admin either by role or by a user_type claim equal to SuperAdmin, ignoring case.
    /// </summary>
    private static bool IsSuperAdmin(ClaimsPrincipal user) =>
        user.IsInRole("SuperAdmin")
        || string.Equals(user.FindFirst("user_type")?.Value, "SuperAdmin", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A permission claim of * grants every permission; any other claim value must match the name,
    /// ignoring case. For example, masters.manage matches MASTERS.MANAGE.
    /// </summary>
    private static bool HasPermission(ClaimsPrincipal user, string permission) =>
        user.HasClaim(claim => claim.Type == "permission"
            && (claim.Value == "*" || string.Equals(claim.Value, permission, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Each mode ends with creation time and then id, both descending, as tie-breakers, so equal
    /// names fall back to newest first. Both category sorts break ties by name ascending. Names and
    /// categories compare ignoring case, and unknown modes use newest first.
    /// </summary>
    private static IOrderedEnumerable<ProductDto> SortForProductPage(IEnumerable<ProductDto> products, string sortMode) =>
        sortMode switch
        {
            ProductSortMode.NameAsc => products.OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase).ThenByDescending(product => product.CreatedAt).ThenByDescending(product => product.Id),
            ProductSortMode.NameDesc => products.OrderByDescending(product => product.Name, StringComparer.OrdinalIgnoreCase).ThenByDescending(product => product.CreatedAt).ThenByDescending(product => product.Id),
            ProductSortMode.CategoryAsc => products.OrderBy(product => product.CategoryName, StringComparer.OrdinalIgnoreCase).ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase).ThenByDescending(product => product.CreatedAt).ThenByDescending(product => product.Id),
            ProductSortMode.CategoryDesc => products.OrderByDescending(product => product.CategoryName, StringComparer.OrdinalIgnoreCase).ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase).ThenByDescending(product => product.CreatedAt).ThenByDescending(product => product.Id),
            _ => products.OrderByDescending(product => product.CreatedAt).ThenByDescending(product => product.Id).ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
        };
}
