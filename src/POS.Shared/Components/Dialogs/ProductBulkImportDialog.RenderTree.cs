/*
 * Hand-builds the render tree for a bulk product entry dialog. The tree has a header with outlet
 * and client labels, an outlet scope picker (plus a client picker for super admins), row actions,
 * a paged spreadsheet of product rows with optional variant and combination editors, a result
 * summary, a save bar and an inline style block. Every input reads its value from a row or variant
 * object and writes back through an EventCallback created against this component. Each edit
 * therefore mutates the shared row data in place and triggers a re-render that recomputes
 * validation, paging and save-readiness text. This method only reads state and wires handlers; all
 * data and decisions come from the helpers it calls, such as PagedRows, RowErrors, CanSave and the
 * search functions.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public partial class ProductBulkImportDialog : ComponentBase
{
    /// <summary>
    /// Emits the whole UI as frames in a fixed order. The integer passed to each Open or Add call
    /// is a sequence number that the renderer uses to match frames between one render and the next.
    /// The numbers are literal constants that rise in source order. One number reused on every loop
    /// pass, such as 125 for each row div, is expected, because each iteration emits the same frame
    /// shape. When editing this tree, keep a constant number per call site rather than computing
    /// one, or the diff loses track of matching frames and can throw away component state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // MudDialog is the single root component, and its two parameters, DialogContent and
        // DialogActions, are render fragments built below. The style block is added after this
        // component closes, as a sibling at the top level of this component's output.
        builder.OpenComponent<MudDialog>(0);
        // DialogContent is passed with AddAttribute as a RenderFragment lambda. MudDialog invokes
        // the lambda when it renders, so the lambda reads _rows, _result and the paging fields at
        // that point. Every branch below is decided again on each render of the dialog.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            // Outer wrapper. The inline CSS gives it a minimum width of min(1120px, viewport minus
            // 72px) and drops that minimum at widths of 900px or less. Every content section below
            // nests inside it until the CloseElement at the end of this fragment.
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "bulk-product-dialog");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "bulk-product-head");
            // The static heading text goes in as one raw markup frame. It is inserted without HTML
            // encoding and compared as a single string on re-render. Only the outlet and client
            // labels in the pill that follows are dynamic.
            content.AddMarkupContent(6, "<div><span>Bulk catalog entry</span>\n                    <h2>Bulk Add Products</h2>\n                    <p>Add products in spreadsheet rows, review validation, and save products for the selected outlet.</p></div>\n                ");
            // The scope pill holds an icon and a small block of two lines. OutletLabel is shown in
            // bold over ClientLabel in small type. Both labels go through AddContent, so their
            // text is HTML-encoded, unlike the markup frames around them.
            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "bulk-scope-pill");
            content.OpenComponent<MudIcon>(9);
            content.AddComponentParameter(10, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>");
            content.CloseComponent();
            content.AddMarkupContent(11, "\n                    ");
            content.OpenElement(12, "div");
            content.OpenElement(13, "strong");
            content.AddContent(14, OutletLabel);
            content.CloseElement();
            content.AddMarkupContent(15, "\n                        ");
            content.OpenElement(16, "small");
            content.AddContent(17, ClientLabel);
            content.CloseElement();
            // This closing call ends the label block, and the next call ends the pill. The close
            // button is then added as the last child of the header row, so the CSS space-between
            // layout pushes it to the far edge.
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(18, "\n                ");
            content.OpenComponent<MudIconButton>(19);
            content.AddComponentParameter(20, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
            content.AddComponentParameter(21, "Color", Color.Default);
            content.AddComponentParameter(22, "aria-label", "Close bulk product entry");
            // This icon button and the Cancel button in the action bar both invoke
            // RequestCancelAsync. The Cancel button is disabled while IsSaving is true, while this
            // button is given no Disabled parameter at all.
            content.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCancelAsync));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(24, "\n\n            ");

            // Scope card: a flat, outlined paper holding a MudGrid of half-width items (xs 12, md
            // 6). On small screens each picker takes a full row; from the medium breakpoint up the
            // two pickers sit side by side.
            content.OpenComponent<MudPaper>(25);
            content.AddComponentParameter(26, "Class", "pa-3 mb-3");
            content.AddComponentParameter(27, "Elevation", 0);
            content.AddComponentParameter(28, "Outlined", true);
            content.AddAttribute(29, "ChildContent", (RenderFragment)(scope =>
            {
                scope.OpenComponent<MudGrid>(30);
                scope.AddComponentParameter(31, "Spacing", 2);
                scope.AddAttribute(32, "ChildContent", (RenderFragment)(grid =>
                {
                    // The client picker is emitted only for super admins. When IsSuperAdmin is
                    // false, its frames (sequence 33 to 47) are skipped, while the outlet item
                    // keeps its own numbers from 48. Toggling the flag therefore inserts or
                    // removes just this one grid item.
                    if (IsSuperAdmin)
                    {
                        grid.OpenComponent<MudItem>(33);
                        grid.AddComponentParameter(34, "xs", 12);
                        grid.AddComponentParameter(35, "md", 6);
                        grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudAutocomplete<ClientTenantDto>>(37);
                            // The binding is one way per render. Value is read from
                            // _selectedClient, and a pick is sent to OnBulkClientChangedAsync. On
                            // the next render, Value is read again from _selectedClient, so
                            // whatever that handler leaves in the field is what the picker shows.
                            item.AddComponentParameter(38, "Value", _selectedClient);
                            item.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<ClientTenantDto>(this, OnBulkClientChangedAsync));
                            item.AddComponentParameter(40, "Label", "Client");
                            // SearchBulkClientsAsync receives the typed text and a cancellation
                            // token from the autocomplete. With MinCharacters 0 and OpenOnFocus
                            // true, it is called as soon as the box gains focus, possibly with
                            // empty text, so it needs to return a usable list for empty input.
                            item.AddComponentParameter(41, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ClientTenantDto>>>(SearchBulkClientsAsync));
                            item.AddComponentParameter(42, "ToStringFunc", (Func<ClientTenantDto, string>)FormatBulkClient);
                            item.AddComponentParameter(43, "Variant", Variant.Outlined);
                            item.AddComponentParameter(44, "Margin", Margin.Dense);
                            item.AddComponentParameter(45, "OpenOnFocus", true);
                            item.AddComponentParameter(46, "MinCharacters", 0);
                            item.AddComponentParameter(47, "Clearable", false);
                            // SetKey ties this autocomplete to BulkClientScopeComponentKey. While
                            // the key value stays the same across renders, Blazor reuses the same
                            // instance. When the key value differs, the old instance is disposed
                            // and a new one is created, which drops any text or popup state held
                            // inside the component.
                            item.SetKey(BulkClientScopeComponentKey);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    // The outlet item is emitted for every user, so the outlet picker is always
                    // present and is the only scope picker when IsSuperAdmin is false.
                    grid.OpenComponent<MudItem>(48);
                    grid.AddComponentParameter(49, "xs", 12);
                    grid.AddComponentParameter(50, "md", 6);
                    grid.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
                    {
                        // The outlet picker mirrors the client picker. It reads _selectedOutlet,
                        // sends picks to OnBulkOutletChangedAsync, searches through
                        // SearchBulkOutletsAsync and displays entries with FormatBulkOutlet. Like
                        // the client picker, it opens on focus with no minimum characters.
                        item.OpenComponent<MudAutocomplete<OutletDto>>(52);
                        item.AddComponentParameter(53, "Value", _selectedOutlet);
                        item.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<OutletDto>(this, OnBulkOutletChangedAsync));
                        item.AddComponentParameter(55, "Label", "Outlet");
                        item.AddComponentParameter(56, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<OutletDto>>>(SearchBulkOutletsAsync));
                        item.AddComponentParameter(57, "ToStringFunc", (Func<OutletDto, string>)FormatBulkOutlet);
                        item.AddComponentParameter(58, "Variant", Variant.Outlined);
                        item.AddComponentParameter(59, "Margin", Margin.Dense);
                        item.AddComponentParameter(60, "OpenOnFocus", true);
                        item.AddComponentParameter(61, "MinCharacters", 0);
                        // Clearable false means neither scope picker shows a clear button, unlike
                        // the row-level autocompletes further down, which set Clearable to true.
                        item.AddComponentParameter(62, "Clearable", false);
                        // Keyed by BulkOutletScopeComponentKey. Assigning a new value to that key
                        // before a render forces a fresh outlet autocomplete instead of reusing
                        // the old one, with the same reuse rule as the client picker.
                        item.SetKey(BulkOutletScopeComponentKey);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                scope.CloseComponent();
            }));
            content.CloseComponent();
            content.AddMarkupContent(63, "\n\n            ");

            // Entry card: a heading, three sheet-level buttons and a hint line. The buttons change
            // _rows through AddBlankRow, AddFiveRows and ClearRows. The re-render that follows
            // each click decides whether the sheet or the empty-state panel appears below.
            content.OpenComponent<MudPaper>(64);
            content.AddComponentParameter(65, "Class", "bulk-product-entry-card");
            content.AddComponentParameter(66, "Elevation", 0);
            content.AddAttribute(67, "ChildContent", (RenderFragment)(entry =>
            {
                entry.OpenElement(68, "div");
                entry.AddAttribute(69, "class", "bulk-product-entry-head");
                entry.AddMarkupContent(70, "<div><span>Product rows</span>\n                        <strong>Add products in spreadsheet rows</strong>\n                        <small>Each row is the source of truth. Fill product name, category, tax, UOM, and price, or add variants with selling prices.</small></div>\n                    ");
                entry.OpenElement(71, "div");
                entry.AddAttribute(72, "class", "bulk-entry-actions");

                entry.OpenComponent<MudButton>(73);
                entry.AddComponentParameter(74, "Variant", Variant.Filled);
                entry.AddComponentParameter(75, "Color", Color.Primary);
                entry.AddComponentParameter(76, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                // AddBlankRow is also wired to the Add First Row button of the empty-state panel.
                // The first row and every later single row therefore come from the same handler.
                entry.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBlankRow));
                entry.AddComponentParameter(78, "Class", "bulk-add-row-button");
                entry.AddAttribute(79, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(80, "\n                            Add Row\n                        ");
                }));
                entry.CloseComponent();
                entry.AddMarkupContent(81, "\n                        ");

                entry.OpenComponent<MudButton>(82);
                entry.AddComponentParameter(83, "Variant", Variant.Outlined);
                entry.AddComponentParameter(84, "Color", Color.Primary);
                entry.AddComponentParameter(85, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M17,19.22H5V7h7V5H5C3.9,5,3,5.9,3,7v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2v-7h-2V19.22z\"/><path d=\"M19,2h-2v3h-3c0.01,0.01,0,2,0,2h3v2.99c0.01,0.01,2,0,2,0V7h3V5h-3V2z\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"9\"/><polygon points=\"7,12 7,14 15,14 15,12 12,12\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"15\"/></g></g>");
                // The outlined Add 5 Rows button calls AddFiveRows, a separate handler from the
                // one behind Add Row.
                entry.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFiveRows));
                entry.AddAttribute(87, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(88, "\n                            Add 5 Rows\n                        ");
                }));
                entry.CloseComponent();
                entry.AddMarkupContent(89, "\n                        ");

                entry.OpenComponent<MudButton>(90);
                entry.AddComponentParameter(91, "Variant", Variant.Outlined);
                entry.AddComponentParameter(92, "Color", Color.Default);
                entry.AddComponentParameter(93, "StartIcon", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M12,5V2L8,6l4,4V7c3.31,0,6,2.69,6,6c0,2.97-2.17,5.43-5,5.91v2.02c3.95-0.49,7-3.85,7-7.93C20,8.58,16.42,5,12,5z\"/><path d=\"M6,13c0-1.65,0.67-3.15,1.76-4.24L6.34,7.34C4.9,8.79,4,10.79,4,13c0,4.08,3.05,7.44,7,7.93v-2.02 C8.17,18.43,6,15.97,6,13z\"/></g></g>");
                entry.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearRows));
                // Clear is disabled at zero rows, the same condition under which the sheet is
                // swapped for the empty-state panel. ClearRows can therefore only be clicked when
                // at least one row exists.
                entry.AddComponentParameter(95, "Disabled", _rows.Count == 0);
                entry.AddAttribute(96, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(97, "\n                            Clear\n                        ");
                }));
                entry.CloseComponent();

                entry.CloseElement();
                entry.CloseElement();
                entry.AddMarkupContent(98, "\n                ");
                // The hint strip shows PreviewSummary as encoded text. It renders on every pass,
                // including when _rows is empty, so the summary text is visible before any row
                // exists.
                entry.OpenElement(99, "div");
                entry.AddAttribute(100, "class", "bulk-entry-hint");
                entry.OpenComponent<MudIcon>(101);
                entry.AddComponentParameter(102, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25L19 9zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12l-5.5-2.5zM19 15l-1.25 2.75L15 19l2.75 1.25L19 23l1.25-2.75L23 19l-2.75-1.25L19 15z\"/>");
                entry.CloseComponent();
                entry.AddMarkupContent(103, "\n                    ");
                entry.OpenElement(104, "span");
                entry.AddContent(105, PreviewSummary);
                entry.CloseElement();
                entry.CloseElement();
            }));
            content.CloseComponent();

            // Branch on row count. With at least one row, the paged sheet and its footer render;
            // with none, the empty-state panel renders instead. The two branches use disjoint
            // sequence ranges (106 to 521 and 522 to 537), so switching between them replaces one
            // subtree with the other.
            if (_rows.Count > 0)
            {
                content.OpenElement(106, "div");
                content.AddAttribute(107, "class", "bulk-preview-wrap bulk-sheet-wrap");
                content.OpenElement(108, "div");
                content.AddAttribute(109, "class", "bulk-sheet-scroll");

                content.OpenElement(110, "div");
                // The header row and every data-row grid get the without-food class when
                // UsesFoodPreparation is false. The CSS then switches from ten grid tracks to
                // nine, dropping the 108px food track. When the flag is true, the concatenation
                // with null leaves a trailing space in the class string, which a class list
                // ignores.
                content.AddAttribute(111, "class", "bulk-sheet-grid bulk-sheet-head-row " + (!UsesFoodPreparation ? "without-food" : null));
                content.AddMarkupContent(112, "<span>#</span>\n                            ");
                content.AddMarkupContent(113, "<span>Product</span>\n                            ");
                // The category header text comes from CategoryGuide.ProductFieldLabel. Each row's
                // category placeholder comes from the same guide's ProductFieldPlaceholder, so
                // header and inputs draw their wording from one source.
                content.OpenElement(114, "span");
                content.AddContent(115, CategoryGuide.ProductFieldLabel);
                content.CloseElement();
                content.AddMarkupContent(116, "\n                            ");
                content.AddMarkupContent(117, "<span>Selling price</span>");
                // Header cells must line up one-to-one with the cells emitted per row in the loop.
                // With food there are ten: number, product, category, price, food, tax, UOM,
                // quick, variant, and a blank over the delete button. These match the ten tracks
                // of .bulk-sheet-grid. Without food, both header and rows drop to nine. Adding a
                // column means changing the header, the row loop and both CSS templates together.
                if (UsesFoodPreparation)
                {
                    content.AddMarkupContent(118, "<span>Food</span>");
                }
                content.AddMarkupContent(119, "<span>Tax rule</span>\n                            ");
                content.AddMarkupContent(120, "<span>UOM</span>\n                            ");
                content.AddMarkupContent(121, "<span>Quick</span>\n                            ");
                content.OpenElement(122, "span");
                // The variant column header uses VariantGuide.Title, the same title the variant
                // builder shows when a row is expanded.
                content.AddContent(123, VariantGuide.Title);
                content.CloseElement();
                // The trailing empty span fills the last track, which in each data row holds the
                // delete button inside .bulk-sheet-actions.
                content.AddMarkupContent(124, "\n                            <span></span>");
                content.CloseElement();

                // Only PagedRows are emitted. Rows on other pages have no components in the tree,
                // and their data lives solely in the row objects until their page is shown again.
                foreach (var row in PagedRows)
                {
                    // Errors are computed once per row per render. The same list feeds both the
                    // has-error class and the error chips, so the two agree within a pass. Whether
                    // they are visible is a separate decision made by ShouldShowRowErrors from the
                    // row and that list.
                    var errors = RowErrors(row);
                    var showErrors = ShouldShowRowErrors(row, errors);

                    // Each row is one div. It holds the main group (the sheet grid plus the
                    // product details panel), then the optional variant builder, then the optional
                    // error chips. The CloseElement after the error block ends it.
                    content.OpenElement(125, "div");
                    content.AddAttribute(126, "class", "bulk-sheet-row " + (showErrors ? "has-error" : null));
                    content.OpenElement(127, "div");
                    content.AddAttribute(128, "class", "bulk-main-product-group");
                    content.OpenElement(129, "div");
                    content.AddAttribute(130, "class", "bulk-sheet-grid " + (!UsesFoodPreparation ? "without-food" : null));

                    content.OpenElement(131, "span");
                    content.AddAttribute(132, "class", "bulk-row-no");
                    // Shows row.RowNumber rather than the position on the current page. Numbering
                    // therefore stays fixed across pages: with a page size of 10, the first row on
                    // page two shows that row object's number, not 1.
                    content.AddContent(133, row.RowNumber);
                    content.CloseElement();
                    content.AddMarkupContent(134, "\n                                        ");

                    // Product name is a string autocomplete used as a free-text box with
                    // suggestions. CoerceValue true lets typed text become the value even when
                    // SearchProductNamesAsync does not return it. MinCharacters 1 with OpenOnFocus
                    // false means the list appears only after the first typed character, capped at
                    // 80 entries.
                    content.OpenComponent<MudAutocomplete<string>>(135);
                    content.AddComponentParameter(136, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchProductNamesAsync));
                    content.AddComponentParameter(137, "Placeholder", "Product name");
                    content.AddComponentParameter(138, "Dense", true);
                    content.AddComponentParameter(139, "Variant", Variant.Outlined);
                    content.AddComponentParameter(140, "Margin", Margin.Dense);
                    content.AddComponentParameter(141, "Clearable", true);
                    content.AddComponentParameter(142, "CoerceText", true);
                    content.AddComponentParameter(143, "CoerceValue", true);
                    content.AddComponentParameter(144, "ResetValueOnEmptyText", false);
                    content.AddComponentParameter(145, "OpenOnFocus", false);
                    content.AddComponentParameter(146, "MinCharacters", 1);
                    content.AddComponentParameter(147, "MaxItems", 80);
                    content.AddComponentParameter(148, "Value", row.Name);
                    // Each ValueChanged lambda captures the row from this iteration of the
                    // foreach. C# gives every iteration its own loop variable, so an edit lands on
                    // the right row object. Because the callback is created with this component as
                    // receiver, ComponentBase re-renders after the assignment, which refreshes
                    // errors, readiness text and variant-dependent states.
                    content.AddComponentParameter(149, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.Name = value));
                    content.CloseComponent();
                    content.AddMarkupContent(150, "\n                                        ");

                    // The row stores its category as a text path, not as a DTO. Value is rebuilt
                    // on each render by CategoryForPath(row.CategoryPath), and a pick is stored
                    // back as CategoryLabel(category), the same function used as ToStringFunc. The
                    // box shows a selection only when CategoryForPath maps the stored label back
                    // to a category.
                    content.OpenComponent<MudAutocomplete<CategoryDto>>(151);
                    content.AddComponentParameter(152, "Value", CategoryForPath(row.CategoryPath));
                    content.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<CategoryDto>(this, category => row.CategoryPath = CategoryLabel(category)));
                    content.AddComponentParameter(154, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<CategoryDto>>>(SearchCategoriesAsync));
                    content.AddComponentParameter(155, "ToStringFunc", new Func<CategoryDto, string>(CategoryLabel));
                    content.AddComponentParameter(156, "Placeholder", CategoryGuide.ProductFieldPlaceholder);
                    content.AddComponentParameter(157, "Dense", true);
                    content.AddComponentParameter(158, "Margin", Margin.Dense);
                    content.AddComponentParameter(159, "Variant", Variant.Outlined);
                    content.AddComponentParameter(160, "Clearable", true);
                    content.AddComponentParameter(161, "OpenOnFocus", true);
                    content.AddComponentParameter(162, "MinCharacters", 0);
                    content.AddComponentParameter(163, "CoerceText", true);
                    // CoerceValue false with ResetValueOnEmptyText true means free text is not
                    // turned into a category. Only picking an item or clearing changes the path.
                    // Clearing can pass null through ValueChanged, so CategoryLabel may be called
                    // with null.
                    content.AddComponentParameter(164, "CoerceValue", false);
                    content.AddComponentParameter(165, "ResetValueOnEmptyText", true);
                    content.AddComponentParameter(166, "MaxItems", 80);
                    content.CloseComponent();
                    content.AddMarkupContent(167, "\n                                        ");

                    // Selling price is disabled once HasVariants(row) is true, in line with the
                    // builder text saying prices come from variants. Disabling does not reset the
                    // value, so an earlier row price stays on the row object. Min 0m stops the
                    // field from going below zero.
                    content.OpenComponent<MudNumericField<decimal>>(168);
                    content.AddComponentParameter(169, "Margin", Margin.Dense);
                    content.AddComponentParameter(170, "Variant", Variant.Outlined);
                    content.AddComponentParameter(171, "Min", 0m);
                    content.AddComponentParameter(172, "Disabled", HasVariants(row));
                    content.AddComponentParameter(173, "Value", row.SellingPrice);
                    content.AddComponentParameter(174, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => row.SellingPrice = value));
                    content.CloseComponent();

                    // The food cell appears only when UsesFoodPreparation is true, in step with
                    // the header cell and the CSS track. Each entry of FoodTypeOptions serves as
                    // both the item value and its visible text.
                    if (UsesFoodPreparation)
                    {
                        content.OpenComponent<MudSelect<string>>(175);
                        content.AddComponentParameter(176, "Dense", true);
                        content.AddComponentParameter(177, "Margin", Margin.Dense);
                        content.AddComponentParameter(178, "Variant", Variant.Outlined);
                        content.AddComponentParameter(179, "Value", row.FoodType);
                        content.AddComponentParameter(180, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.FoodType = value));
                        content.AddAttribute(181, "ChildContent", (RenderFragment)(options =>
                        {
                            foreach (var foodType in FoodTypeOptions)
                            {
                                options.OpenComponent<MudSelectItem<string>>(182);
                                options.AddComponentParameter(183, "Value", foodType);
                                options.AddAttribute(184, "ChildContent", (RenderFragment)(option =>
                                {
                                    option.AddContent(185, foodType);
                                }));
                                options.CloseComponent();
                            }
                        }));
                        content.CloseComponent();
                    }

                    // The tax picker delegates both directions to helpers. TaxRuleForRow(row)
                    // supplies the current DTO, and OnRowTaxRuleChanged(row, rule) receives picks.
                    // Because Clearable is true, that handler can also receive a null rule.
                    // TaxRuleShortLabel formats entries, and the list opens on focus capped at 50.
                    content.OpenComponent<MudAutocomplete<TaxRuleDto>>(186);
                    content.AddComponentParameter(187, "Value", TaxRuleForRow(row));
                    content.AddComponentParameter(188, "ValueChanged", EventCallback.Factory.Create<TaxRuleDto>(this, rule => OnRowTaxRuleChanged(row, rule)));
                    content.AddComponentParameter(189, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<TaxRuleDto>>>(SearchTaxRulesAsync));
                    content.AddComponentParameter(190, "ToStringFunc", (Func<TaxRuleDto, string>)TaxRuleShortLabel);
                    content.AddComponentParameter(191, "Placeholder", "Tax rule");
                    content.AddComponentParameter(192, "Dense", true);
                    content.AddComponentParameter(193, "Margin", Margin.Dense);
                    content.AddComponentParameter(194, "Variant", Variant.Outlined);
                    content.AddComponentParameter(195, "Clearable", true);
                    content.AddComponentParameter(196, "OpenOnFocus", true);
                    content.AddComponentParameter(197, "MinCharacters", 0);
                    content.AddComponentParameter(198, "MaxItems", 50);
                    content.CloseComponent();
                    content.AddMarkupContent(199, "\n                                        ");

                    // UOM is a plain select over AvailableUoms, where each item's value and label
                    // are both uom.Code. As a result, row.Uom holds a code string, and a row whose
                    // Uom is not among the current codes has no matching item to show as selected.
                    content.OpenComponent<MudSelect<string>>(200);
                    content.AddComponentParameter(201, "Dense", true);
                    content.AddComponentParameter(202, "Margin", Margin.Dense);
                    content.AddComponentParameter(203, "Variant", Variant.Outlined);
                    content.AddComponentParameter(204, "Value", row.Uom);
                    content.AddComponentParameter(205, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.Uom = value));
                    content.AddAttribute(206, "ChildContent", (RenderFragment)(options =>
                    {
                        foreach (var uom in AvailableUoms)
                        {
                            options.OpenComponent<MudSelectItem<string>>(207);
                            options.AddComponentParameter(208, "Value", uom.Code);
                            options.AddAttribute(209, "ChildContent", (RenderFragment)(option =>
                            {
                                option.AddContent(210, uom.Code);
                            }));
                            options.CloseComponent();
                        }
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(211, "\n                                    ");

                    // The Quick column checkbox binds row.IsQuickItem directly, with no helper in
                    // between.
                    content.OpenComponent<MudCheckBox<bool>>(212);
                    content.AddComponentParameter(213, "Dense", true);
                    content.AddComponentParameter(214, "Value", row.IsQuickItem);
                    content.AddComponentParameter(215, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => row.IsQuickItem = value));
                    content.CloseComponent();
                    content.AddMarkupContent(216, "\n                                    ");

                    content.OpenComponent<MudButton>(217);
                    content.AddComponentParameter(218, "Variant", Variant.Outlined);
                    content.AddComponentParameter(219, "Color", Color.Primary);
                    content.AddComponentParameter(220, "Size", Size.Small);
                    content.AddComponentParameter(221, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>");
                    // The variant button calls ShowVariantBuilder(row), and its label comes from
                    // VariantButtonText(row). The .bulk-variant-button CSS keeps the label on one
                    // line in a button at least 132px wide that fills its 140px track.
                    content.AddComponentParameter(222, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowVariantBuilder(row)));
                    content.AddComponentParameter(223, "Class", "bulk-variant-button");
                    content.AddAttribute(224, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(225, VariantButtonText(row));
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(226, "\n                                    ");

                    // The delete control sits in the last grid track. It calls RemoveRow(row) on
                    // click; this tree has no confirmation step before it.
                    content.OpenElement(227, "div");
                    content.AddAttribute(228, "class", "bulk-sheet-actions");
                    content.OpenComponent<MudIconButton>(229);
                    content.AddComponentParameter(230, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                    content.AddComponentParameter(231, "Color", Color.Error);
                    content.AddComponentParameter(232, "Size", Size.Small);
                    content.AddComponentParameter(233, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRow(row)));
                    content.CloseComponent();
                    content.CloseElement();
                    // This closing call ends the sheet grid. The product details panel that
                    // follows is still inside the main product group, so it draws below the grid
                    // cells within the same bordered box.
                    content.CloseElement();
                    content.AddMarkupContent(234, "\n                                ");

                    // Secondary product fields sit in a panel laid out by an eight-track grid.
                    // With food preparation there are exactly eight items: HSN, kitchen, universal
                    // barcode, brand, short code, purchase, commission and track stock. Without
                    // food there are seven, leaving the last track empty. Below 900px the grid
                    // becomes one column.
                    content.OpenElement(235, "div");
                    content.AddAttribute(236, "class", "bulk-product-details-panel");
                    content.OpenElement(237, "div");
                    content.AddAttribute(238, "class", "bulk-product-details-head");
                    content.OpenComponent<MudIcon>(239);
                    content.AddComponentParameter(240, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>");
                    content.CloseComponent();
                    content.AddMarkupContent(241, "\n                                        ");
                    content.AddMarkupContent(242, "<div><strong>Product details</strong></div>");
                    content.CloseElement();
                    content.AddMarkupContent(243, "\n                                    ");

                    content.OpenElement(244, "div");
                    content.AddAttribute(245, "class", "bulk-product-details-grid");

                    content.OpenComponent<MudTextField<string>>(246);
                    content.AddComponentParameter(247, "Label", "HSN");
                    content.AddComponentParameter(248, "Margin", Margin.Dense);
                    content.AddComponentParameter(249, "Variant", Variant.Outlined);
                    content.AddComponentParameter(250, "Value", row.HsnCode);
                    content.AddComponentParameter(251, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.HsnCode = value));
                    content.CloseComponent();

                    if (UsesFoodPreparation)
                    {
                        // Kitchen is a free-text autocomplete with suggestions from
                        // SearchKitchenDepartmentsAsync. It appears only when UsesFoodPreparation
                        // is true, opens on focus with no minimum characters, and caps the list at
                        // 50. CoerceValue keeps typed names that are not in the list.
                        content.OpenComponent<MudAutocomplete<string>>(252);
                        content.AddComponentParameter(253, "Label", "Kitchen");
                        content.AddComponentParameter(254, "Placeholder", "Search kitchen");
                        content.AddComponentParameter(255, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchKitchenDepartmentsAsync));
                        content.AddComponentParameter(256, "CoerceText", true);
                        content.AddComponentParameter(257, "CoerceValue", true);
                        content.AddComponentParameter(258, "ResetValueOnEmptyText", false);
                        content.AddComponentParameter(259, "Clearable", true);
                        content.AddComponentParameter(260, "OpenOnFocus", true);
                        content.AddComponentParameter(261, "MinCharacters", 0);
                        content.AddComponentParameter(262, "MaxItems", 50);
                        content.AddComponentParameter(263, "Margin", Margin.Dense);
                        content.AddComponentParameter(264, "Variant", Variant.Outlined);
                        content.AddComponentParameter(265, "Value", row.KitchenDepartment);
                        content.AddComponentParameter(266, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.KitchenDepartment = value));
                        content.CloseComponent();
                    }

                    // The product universal barcode is typed by hand into row.UniversalBarcode.
                    // The variant POS barcode, by contrast, has no input and is only described in
                    // static text on each variant card.
                    content.OpenComponent<MudTextField<string>>(267);
                    content.AddComponentParameter(268, "Label", "Product universal barcode");
                    content.AddComponentParameter(269, "Margin", Margin.Dense);
                    content.AddComponentParameter(270, "Variant", Variant.Outlined);
                    content.AddComponentParameter(271, "Value", row.UniversalBarcode);
                    content.AddComponentParameter(272, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.UniversalBarcode = value));
                    content.CloseComponent();
                    content.AddMarkupContent(273, "\n                                        ");

                    content.OpenComponent<MudTextField<string>>(274);
                    content.AddComponentParameter(275, "Label", "Brand");
                    content.AddComponentParameter(276, "Margin", Margin.Dense);
                    content.AddComponentParameter(277, "Variant", Variant.Outlined);
                    content.AddComponentParameter(278, "Value", row.BrandName);
                    content.AddComponentParameter(279, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.BrandName = value));
                    content.CloseComponent();
                    content.AddMarkupContent(280, "\n                                        ");

                    content.OpenComponent<MudTextField<string>>(281);
                    content.AddComponentParameter(282, "Label", "Short code");
                    content.AddComponentParameter(283, "Margin", Margin.Dense);
                    content.AddComponentParameter(284, "Variant", Variant.Outlined);
                    content.AddComponentParameter(285, "Value", row.ProductCode);
                    content.AddComponentParameter(286, "ValueChanged", EventCallback.Factory.Create<string>(this, value => row.ProductCode = value));
                    content.CloseComponent();
                    content.AddMarkupContent(287, "\n                                        ");

                    // The product-level purchase price is bound to row.PurchasePrice with a floor
                    // of 0. Variant cards carry their own purchase and selling prices, bound to
                    // the variant objects.
                    content.OpenComponent<MudNumericField<decimal>>(288);
                    content.AddComponentParameter(289, "Label", "Purchase");
                    content.AddComponentParameter(290, "Margin", Margin.Dense);
                    content.AddComponentParameter(291, "Variant", Variant.Outlined);
                    content.AddComponentParameter(292, "Min", 0m);
                    content.AddComponentParameter(293, "Value", row.PurchasePrice);
                    content.AddComponentParameter(294, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => row.PurchasePrice = value));
                    content.CloseComponent();
                    content.AddMarkupContent(295, "\n                                        ");

                    // Commission is a percentage limited to 0 to 100 in steps of 0.25, so reaching
                    // 12.5 from zero takes 50 spinner clicks. The helper text names the base as
                    // the net sale after discounts; this field only displays that note and
                    // computes nothing.
                    content.OpenComponent<MudNumericField<decimal>>(296);
                    content.AddComponentParameter(297, "Label", "Sales commission %");
                    content.AddComponentParameter(298, "HelperText", "Net sale after discounts");
                    content.AddComponentParameter(299, "Margin", Margin.Dense);
                    content.AddComponentParameter(300, "Variant", Variant.Outlined);
                    content.AddComponentParameter(301, "Min", 0m);
                    content.AddComponentParameter(302, "Max", 100m);
                    content.AddComponentParameter(303, "Step", 0.25m);
                    content.AddComponentParameter(304, "Value", row.SalesCommissionPercent);
                    content.AddComponentParameter(305, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => row.SalesCommissionPercent = value));
                    content.CloseComponent();
                    content.AddMarkupContent(306, "\n                                        ");

                    // Track stock for the product binds row.TrackStock. Each variant card has its
                    // own TrackStock checkbox, and this one does not change them in this tree.
                    content.OpenComponent<MudCheckBox<bool>>(307);
                    content.AddComponentParameter(308, "Label", "Track product stock");
                    content.AddComponentParameter(309, "Dense", true);
                    content.AddComponentParameter(310, "Value", row.TrackStock);
                    content.AddComponentParameter(311, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => row.TrackStock = value));
                    content.CloseComponent();

                    content.CloseElement();
                    content.CloseElement();
                    // This closes the main product group. The variant builder and error chips that
                    // follow are siblings inside the row div, outside the bordered group.
                    content.CloseElement();

                    // The variant builder renders only when IsRowExpanded(row) is true. When that
                    // is false, none of its components exist, and variant data remains only in the
                    // row's VariantRows and in whatever the matrix helpers store.
                    if (IsRowExpanded(row))
                    {
                        content.OpenElement(312, "div");
                        content.AddAttribute(313, "class", "bulk-sheet-details");
                        content.OpenElement(314, "div");
                        content.AddAttribute(315, "class", "bulk-variant-builder");

                        content.OpenElement(316, "div");
                        content.AddAttribute(317, "class", "bulk-variant-builder-head");
                        content.OpenElement(318, "div");
                        content.OpenElement(319, "strong");
                        content.AddContent(320, VariantGuide.Title);
                        content.CloseElement();
                        content.AddMarkupContent(321, "\n                                                ");
                        content.OpenElement(322, "span");
                        content.AddContent(323, VariantGuide.Description);
                        // Two content frames in the same span join VariantGuide.Description with a
                        // fixed sentence. The leading space in the literal is what separates the
                        // two texts.
                        content.AddContent(324, " If variants are added, product price is taken from variants.");
                        content.CloseElement();
                        content.CloseElement();
                        content.AddMarkupContent(325, "\n                                            ");

                        content.OpenElement(326, "div");
                        content.AddAttribute(327, "class", "bulk-variant-head-actions");
                        content.OpenComponent<MudButton>(328);
                        content.AddComponentParameter(329, "Variant", Variant.Filled);
                        content.AddComponentParameter(330, "Color", Color.Primary);
                        content.AddComponentParameter(331, "Size", Size.Small);
                        content.AddComponentParameter(332, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                        // Add one variant calls AddVariant(row). The chip beside it and the card
                        // list below reflect the result on the re-render that follows.
                        content.AddComponentParameter(333, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddVariant(row)));
                        content.AddComponentParameter(334, "Class", "bulk-add-variant-button");
                        content.AddAttribute(335, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddMarkupContent(336, "\n                                                    Add one variant\n                                                ");
                        }));
                        content.CloseComponent();
                        content.AddMarkupContent(337, "\n                                                ");

                        content.OpenComponent<MudButton>(338);
                        content.AddComponentParameter(339, "Variant", Variant.Text);
                        content.AddComponentParameter(340, "Color", Color.Primary);
                        content.AddComponentParameter(341, "Size", Size.Small);
                        content.AddComponentParameter(342, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 5v14c0 1.1.89 2 2 2h6V3H5c-1.11 0-2 .9-2 2zm16-2h-6v8h8V5c0-1.1-.9-2-2-2zm-6 18h6c1.1 0 2-.9 2-2v-6h-8v8z\"/>");
                        // The button label and the combination panel below both read
                        // IsBulkCombinationOpen(row) in the same render. They therefore change
                        // together after ToggleBulkCombinations(row) runs.
                        content.AddComponentParameter(343, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBulkCombinations(row)));
                        content.AddAttribute(344, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddContent(345, IsBulkCombinationOpen(row) ? "Hide combinations" : "Generate combinations");
                        }));
                        content.CloseComponent();
                        content.AddMarkupContent(346, "\n                                                ");

                        content.OpenComponent<MudChip<string>>(347);
                        content.AddComponentParameter(348, "Color", Color.Primary);
                        content.AddComponentParameter(349, "Variant", Variant.Outlined);
                        content.AddComponentParameter(350, "Size", Size.Small);
                        content.AddAttribute(351, "ChildContent", (RenderFragment)(chip =>
                        {
                            // The chip text interpolates VariantCount(row), so a count of 3 reads
                            // "3 variant(s)". The empty-state check further down uses
                            // row.VariantRows.Count instead.
                            chip.AddContent(352, $"{VariantCount(row)} variant(s)");
                        }));
                        content.CloseComponent();
                        content.CloseElement();
                        content.CloseElement();

                        // The combination panel uses the hint styling with an inline grid of 1fr
                        // 1fr auto. The heading spans every track, the two axis fields and the
                        // Create button share one row, and the warning alert spans the full width
                        // below them.
                        if (IsBulkCombinationOpen(row))
                        {
                            content.OpenElement(353, "div");
                            content.AddAttribute(354, "class", "bulk-entry-hint");
                            content.AddAttribute(355, "style", "display:grid;grid-template-columns:1fr 1fr auto;gap:10px;align-items:center;margin:10px 0 14px");
                            content.AddMarkupContent(356, "<div style=\"grid-column:1/-1;display:flex;flex-direction:column\"><strong>Bulk combination builder</strong>\n                                                        <small>Comma-separated values generate profile-based variant rows for this product only.</small></div>\n                                                    ");

                            content.OpenComponent<MudTextField<string>>(357);
                            // The first axis text is read with BulkMatrixFirst(row) and written
                            // with SetBulkMatrixFirst(row, value), rather than bound to a row
                            // property. The second axis below uses the matching pair, and labels
                            // and placeholders come from VariantGuide.
                            content.AddComponentParameter(358, "Value", BulkMatrixFirst(row));
                            content.AddComponentParameter(359, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetBulkMatrixFirst(row, value)));
                            content.AddComponentParameter(360, "Label", VariantGuide.FirstAxisLabel);
                            content.AddComponentParameter(361, "Placeholder", VariantGuide.FirstAxisPlaceholder);
                            content.AddComponentParameter(362, "Variant", Variant.Outlined);
                            content.AddComponentParameter(363, "Margin", Margin.Dense);
                            content.CloseComponent();
                            content.AddMarkupContent(364, "\n                                                    ");

                            content.OpenComponent<MudTextField<string>>(365);
                            content.AddComponentParameter(366, "Value", BulkMatrixSecond(row));
                            content.AddComponentParameter(367, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetBulkMatrixSecond(row, value)));
                            content.AddComponentParameter(368, "Label", VariantGuide.SecondAxisLabel);
                            content.AddComponentParameter(369, "Placeholder", VariantGuide.SecondAxisPlaceholder);
                            content.AddComponentParameter(370, "Variant", Variant.Outlined);
                            content.AddComponentParameter(371, "Margin", Margin.Dense);
                            content.CloseComponent();
                            content.AddMarkupContent(372, "\n                                                    ");

                            content.OpenComponent<MudButton>(373);
                            content.AddComponentParameter(374, "Variant", Variant.Filled);
                            content.AddComponentParameter(375, "Color", Color.Primary);
                            content.AddComponentParameter(376, "StartIcon", "<g fill-rule=\"evenodd\"><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 3v8h8V3H3zm6 6H5V5h4v4zm-6 4v8h8v-8H3zm6 6H5v-4h4v4zm4-16v8h8V3h-8zm6 6h-4V5h4v4zm-6 4v8h8v-8h-8zm6 6h-4v-4h4v4z\"/></g>");
                            // Create combinations calls GenerateBulkCombinations(row). Per the
                            // panel text, the comma-separated axis values become variant rows for
                            // this product only. Any problem is reported through
                            // BulkMatrixError(row).
                            content.AddComponentParameter(377, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GenerateBulkCombinations(row)));
                            content.AddAttribute(378, "ChildContent", (RenderFragment)(label =>
                            {
                                label.AddContent(379, "Create combinations");
                            }));
                            content.CloseComponent();

                            // BulkMatrixError(row) is called twice, once for the check and once
                            // for the text. The alert appears only for a message that is not
                            // blank, so null, empty or whitespace results hide it.
                            if (!string.IsNullOrWhiteSpace(BulkMatrixError(row)))
                            {
                                content.OpenComponent<MudAlert>(380);
                                content.AddComponentParameter(381, "Severity", Severity.Warning);
                                content.AddComponentParameter(382, "Dense", true);
                                content.AddComponentParameter(383, "Style", "grid-column:1/-1");
                                content.AddAttribute(384, "ChildContent", (RenderFragment)(alert =>
                                {
                                    alert.AddContent(385, BulkMatrixError(row));
                                }));
                                content.CloseComponent();
                            }
                            content.CloseElement();
                        }

                        // With no variant rows, the builder shows VariantGuide.Description as an
                        // empty-state message. Otherwise it renders one card per variant.
                        if (row.VariantRows.Count == 0)
                        {
                            content.OpenElement(386, "div");
                            content.AddAttribute(387, "class", "bulk-variant-empty");
                            content.AddContent(388, VariantGuide.Description);
                            content.CloseElement();
                        }
                        else
                        {
                            content.OpenElement(389, "div");
                            content.AddAttribute(390, "class", "bulk-variant-list");
                            // The foreach reads row.VariantRows directly during rendering.
                            // AddVariant, RemoveVariant and GenerateBulkCombinations run later as
                            // event handlers, not inside this loop, so the list is not changed
                            // while it is being enumerated.
                            foreach (var variant in row.VariantRows)
                            {
                                content.OpenElement(391, "div");
                                // Each card is a seven-track grid holding variant name, purchase
                                // price, selling price, the POS barcode note, universal barcode,
                                // stock and reorder level, in that order. The controls strip spans
                                // the full width beneath them, matching the CSS template.
                                content.AddAttribute(392, "class", "bulk-variant-card");

                                // The variant name is a free-text autocomplete with suggestions
                                // from SearchVariantNamesAsync. CoerceValue true keeps names that
                                // are not in the suggestion list, and the placeholder comes from
                                // VariantGuide.
                                content.OpenComponent<MudAutocomplete<string>>(393);
                                content.AddComponentParameter(394, "Label", "Variant name");
                                content.AddComponentParameter(395, "Placeholder", VariantGuide.VariantPlaceholder);
                                content.AddComponentParameter(396, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchVariantNamesAsync));
                                content.AddComponentParameter(397, "CoerceText", true);
                                content.AddComponentParameter(398, "CoerceValue", true);
                                content.AddComponentParameter(399, "ResetValueOnEmptyText", false);
                                content.AddComponentParameter(400, "Margin", Margin.Dense);
                                content.AddComponentParameter(401, "Variant", Variant.Outlined);
                                content.AddComponentParameter(402, "Value", variant.Name);
                                content.AddComponentParameter(403, "ValueChanged", EventCallback.Factory.Create<string>(this, value => variant.Name = value));
                                content.CloseComponent();
                                content.AddMarkupContent(404, "\n                                                            ");

                                content.OpenComponent<MudNumericField<decimal>>(405);
                                content.AddComponentParameter(406, "Label", "Purchase price");
                                content.AddComponentParameter(407, "Margin", Margin.Dense);
                                content.AddComponentParameter(408, "Variant", Variant.Outlined);
                                content.AddComponentParameter(409, "Min", 0m);
                                content.AddComponentParameter(410, "Value", variant.PurchasePrice);
                                content.AddComponentParameter(411, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => variant.PurchasePrice = value));
                                content.CloseComponent();
                                content.AddMarkupContent(412, "\n                                                            ");

                                content.OpenComponent<MudNumericField<decimal>>(413);
                                content.AddComponentParameter(414, "Label", "Selling price");
                                content.AddComponentParameter(415, "Margin", Margin.Dense);
                                content.AddComponentParameter(416, "Variant", Variant.Outlined);
                                content.AddComponentParameter(417, "Min", 0m);
                                content.AddComponentParameter(418, "Value", variant.SellingPrice);
                                content.AddComponentParameter(419, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => variant.SellingPrice = value));
                                content.CloseComponent();
                                content.AddMarkupContent(420, "\n                                                            ");
                                // The POS barcode note is fixed markup with no input. It states
                                // that the tenant barcode is generated when the products are
                                // saved, so this dialog never collects one.
                                content.AddMarkupContent(421, "<div class=\"bulk-variant-pos-barcode\"><span>Variant POS barcode</span>\n                                                                <strong>Auto on save</strong>\n                                                                <small>Tenant barcode is generated when bulk products are saved.</small></div>\n                                                            ");

                                content.OpenComponent<MudTextField<string>>(422);
                                content.AddComponentParameter(423, "Label", "Variant universal barcode");
                                content.AddComponentParameter(424, "Margin", Margin.Dense);
                                content.AddComponentParameter(425, "Variant", Variant.Outlined);
                                content.AddComponentParameter(426, "Value", variant.UniversalBarcode);
                                content.AddComponentParameter(427, "ValueChanged", EventCallback.Factory.Create<string>(this, value => variant.UniversalBarcode = value));
                                content.CloseComponent();
                                content.AddMarkupContent(428, "\n                                                            ");

                                content.OpenComponent<MudNumericField<int>>(429);
                                content.AddComponentParameter(430, "Label", "Stock");
                                content.AddComponentParameter(431, "Margin", Margin.Dense);
                                content.AddComponentParameter(432, "Variant", Variant.Outlined);
                                content.AddComponentParameter(433, "Min", 0);
                                // Stock and reorder level are disabled when the variant's
                                // TrackStock is false. Unticking that flag only locks the fields;
                                // it does not clear StockQuantity or ReorderLevel, which keep
                                // their last values.
                                content.AddComponentParameter(434, "Disabled", !variant.TrackStock);
                                content.AddComponentParameter(435, "Value", variant.StockQuantity);
                                content.AddComponentParameter(436, "ValueChanged", EventCallback.Factory.Create<int>(this, value => variant.StockQuantity = value));
                                content.CloseComponent();
                                content.AddMarkupContent(437, "\n                                                            ");

                                content.OpenComponent<MudNumericField<int>>(438);
                                content.AddComponentParameter(439, "Label", "Reorder level");
                                content.AddComponentParameter(440, "Margin", Margin.Dense);
                                content.AddComponentParameter(441, "Variant", Variant.Outlined);
                                content.AddComponentParameter(442, "Min", 0);
                                content.AddComponentParameter(443, "Disabled", !variant.TrackStock);
                                content.AddComponentParameter(444, "Value", variant.ReorderLevel);
                                content.AddComponentParameter(445, "ValueChanged", EventCallback.Factory.Create<int>(this, value => variant.ReorderLevel = value));
                                content.CloseComponent();
                                content.AddMarkupContent(446, "\n                                                            ");

                                content.OpenElement(447, "div");
                                content.AddAttribute(448, "class", "bulk-variant-controls");

                                content.OpenComponent<MudCheckBox<bool>>(449);
                                content.AddComponentParameter(450, "Label", "Track stock");
                                content.AddComponentParameter(451, "Dense", true);
                                content.AddComponentParameter(452, "Value", variant.TrackStock);
                                content.AddComponentParameter(453, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => variant.TrackStock = value));
                                content.CloseComponent();
                                content.AddMarkupContent(454, "\n                                                                ");

                                // Default goes through SetDefaultVariant(row, variant, value)
                                // instead of assigning variant.IsDefault directly, so the handler
                                // receives the whole row and not just this variant. The checkbox
                                // then shows variant.IsDefault as it stands after that call.
                                content.OpenComponent<MudCheckBox<bool>>(455);
                                content.AddComponentParameter(456, "Value", variant.IsDefault);
                                content.AddComponentParameter(457, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => SetDefaultVariant(row, variant, value)));
                                content.AddComponentParameter(458, "Label", "Default");
                                content.AddComponentParameter(459, "Dense", true);
                                content.CloseComponent();
                                content.AddMarkupContent(460, "\n                                                                ");

                                // Active and Track stock bind straight to the variant's own flags,
                                // unlike Default above.
                                content.OpenComponent<MudCheckBox<bool>>(461);
                                content.AddComponentParameter(462, "Label", "Active");
                                content.AddComponentParameter(463, "Dense", true);
                                content.AddComponentParameter(464, "Value", variant.IsActive);
                                content.AddComponentParameter(465, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => variant.IsActive = value));
                                content.CloseComponent();
                                content.AddMarkupContent(466, "\n                                                                ");

                                content.OpenComponent<MudIconButton>(467);
                                content.AddComponentParameter(468, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                                content.AddComponentParameter(469, "Color", Color.Error);
                                content.AddComponentParameter(470, "Size", Size.Small);
                                // The variant delete button passes both the row and the variant to
                                // RemoveVariant, so removal is scoped to this row's list.
                                content.AddComponentParameter(471, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveVariant(row, variant)));
                                content.CloseComponent();

                                content.CloseElement();
                                content.CloseElement();
                            }
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();
                    }

                    // Error chips render only when showErrors is true. The has-error class on this
                    // row's div uses the same flag, so the tinted background and the chips appear
                    // together.
                    if (showErrors)
                    {
                        content.OpenElement(472, "div");
                        content.AddAttribute(473, "class", "bulk-row-errors");
                        // Each error string becomes one chip span. The list is the one computed at
                        // the top of this iteration, so chips always match the row's state at
                        // render time.
                        foreach (var error in errors)
                        {
                            content.OpenElement(474, "span");
                            content.AddContent(475, error);
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                // This closes the scroll container. The footer added next sits outside it, so it
                // stays in place while the sheet scrolls within its 56vh maximum height.
                content.CloseElement();
                content.AddMarkupContent(476, "\n                    ");

                content.OpenElement(477, "div");
                content.AddAttribute(478, "class", "bulk-sheet-footer");
                content.OpenElement(479, "span");
                // The footer shows PageRangeText on the left and the paging controls on the right.
                content.AddContent(480, PageRangeText);
                content.CloseElement();
                content.AddMarkupContent(481, "\n                        ");
                content.OpenElement(482, "div");
                content.AddAttribute(483, "class", "bulk-preview-controls");

                // The page size select binds _pageSize for display and sends changes to
                // OnPageSizeChanged. Its options come from PageSizeOptions, each used as both
                // value and label.
                content.OpenComponent<MudSelect<int>>(484);
                content.AddComponentParameter(485, "Value", _pageSize);
                content.AddComponentParameter(486, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                content.AddComponentParameter(487, "Dense", true);
                content.AddComponentParameter(488, "Variant", Variant.Outlined);
                content.AddComponentParameter(489, "Class", "bulk-page-size");
                content.AddAttribute(490, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var size in PageSizeOptions)
                    {
                        options.OpenComponent<MudSelectItem<int>>(491);
                        options.AddComponentParameter(492, "Value", size);
                        options.AddAttribute(493, "ChildContent", (RenderFragment)(option =>
                        {
                            option.AddContent(494, size);
                        }));
                        options.CloseComponent();
                    }
                }));
                content.CloseComponent();
                content.AddMarkupContent(495, "\n                            ");

                content.OpenComponent<MudIconButton>(496);
                content.AddComponentParameter(497, "Icon", "<path d=\"M18.41 16.59L13.82 12l4.59-4.59L17 6l-6 6 6 6zM6 6h2v12H6z\"/><path d=\"M24 24H0V0h24v24z\" fill=\"none\"/>");
                content.AddComponentParameter(498, "Size", Size.Small);
                // First and previous are disabled at page index 0. Next and last, below, are
                // disabled once _pageIndex reaches TotalPages - 1; for example, with TotalPages of
                // 3 they switch off at index 2. If TotalPages were 0, the check 0 >= -1 would
                // still disable them.
                content.AddComponentParameter(499, "Disabled", _pageIndex == 0);
                content.AddComponentParameter(500, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FirstPage));
                content.CloseComponent();
                content.AddMarkupContent(501, "\n                            ");

                content.OpenComponent<MudIconButton>(502);
                content.AddComponentParameter(503, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>");
                content.AddComponentParameter(504, "Size", Size.Small);
                content.AddComponentParameter(505, "Disabled", _pageIndex == 0);
                content.AddComponentParameter(506, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                content.CloseComponent();
                content.AddMarkupContent(507, "\n                            ");

                content.OpenElement(508, "span");
                // PageText sits between the previous and next buttons as encoded text.
                content.AddContent(509, PageText);
                content.CloseElement();
                content.AddMarkupContent(510, "\n                            ");

                content.OpenComponent<MudIconButton>(511);
                content.AddComponentParameter(512, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>");
                content.AddComponentParameter(513, "Size", Size.Small);
                content.AddComponentParameter(514, "Disabled", _pageIndex >= TotalPages - 1);
                content.AddComponentParameter(515, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                content.CloseComponent();
                content.AddMarkupContent(516, "\n                            ");

                content.OpenComponent<MudIconButton>(517);
                content.AddComponentParameter(518, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M5.59 7.41L10.18 12l-4.59 4.59L7 18l6-6-6-6zM16 6h2v12h-2z\"/>");
                content.AddComponentParameter(519, "Size", Size.Small);
                content.AddComponentParameter(520, "Disabled", _pageIndex >= TotalPages - 1);
                content.AddComponentParameter(521, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LastPage));
                content.CloseComponent();

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                // The empty-state panel replaces the sheet when there are no rows. Its only action
                // is Add First Row, which calls the same AddBlankRow handler as the entry card.
                content.OpenComponent<MudPaper>(522);
                content.AddComponentParameter(523, "Class", "bulk-empty-sheet");
                content.AddComponentParameter(524, "Elevation", 0);
                content.AddAttribute(525, "ChildContent", (RenderFragment)(empty =>
                {
                    empty.OpenComponent<MudIcon>(526);
                    empty.AddComponentParameter(527, "Icon", "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M21,8H3V4h18V8z M21,10H3v4h18V10z M21,16H3v4h18V16z\"/>");
                    empty.CloseComponent();
                    empty.AddMarkupContent(528, "\n                    ");
                    empty.AddMarkupContent(529, "<div><strong>No product rows yet</strong>\n                        <span>Add the first row and start filling products like a spreadsheet.</span></div>\n                    ");
                    empty.OpenComponent<MudButton>(530);
                    empty.AddComponentParameter(531, "Variant", Variant.Filled);
                    empty.AddComponentParameter(532, "Color", Color.Primary);
                    empty.AddComponentParameter(533, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                    empty.AddComponentParameter(534, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBlankRow));
                    empty.AddComponentParameter(535, "Class", "bulk-add-row-button");
                    empty.AddAttribute(536, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddMarkupContent(537, "\n                        Add First Row\n                    ");
                    }));
                    empty.CloseComponent();
                }));
                content.CloseComponent();
            }

            // The result card depends only on _result and not on the row count, so it can appear
            // under either the sheet or the empty-state panel.
            if (_result != null)
            {
                content.OpenElement(538, "div");
                content.AddAttribute(539, "class", "bulk-result-card");
                content.OpenElement(540, "div");
                content.OpenElement(541, "strong");
                // The counts are formatted inline. For example, 8 created and 2 failed out of 10
                // read "8 created" above "2 failed out of 10 row(s)".
                content.AddContent(542, $"{_result.CreatedCount} created");
                content.CloseElement();
                content.AddMarkupContent(543, "\n                        ");
                content.OpenElement(544, "span");
                content.AddContent(545, $"{_result.FailedCount} failed out of {_result.TotalRows} row(s)");
                content.CloseElement();
                content.CloseElement();
                // Lists at most six failed rows, in the order of _result.Rows, keeping those with
                // Success false. Further failures are counted in FailedCount but not listed: nine
                // failures give six lines.
                foreach (var failedRow in _result.Rows.Where(resultRow => !resultRow.Success).Take(6))
                {
                    content.OpenElement(546, "p");
                    content.AddContent(547, "Row ");
                    content.AddContent(548, failedRow.RowNumber);
                    content.AddContent(549, ": ");
                    content.AddContent(550, failedRow.Message);
                    content.CloseElement();
                }
                content.CloseElement();
            }
            // This closes the outer wrapper opened at the top of DialogContent. Every section
            // above nests inside it.
            content.CloseElement();
        }));

        // DialogActions holds the readiness bar, a spacer, Cancel, and the tooltip-wrapped Save
        // button.
        builder.AddAttribute(551, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(552, "div");
            // The bar is "ready" when CanSave is true or when no validation errors are visible. It
            // is "blocked" only when saving is not possible and errors are showing. The icon below
            // uses the same condition, and SaveReadinessText supplies the wording for both the bar
            // and the tooltip.
            actions.AddAttribute(553, "class", "bulk-save-state " + (CanSave || !HasVisibleValidationErrors ? "ready" : "blocked"));
            actions.OpenComponent<MudIcon>(554);
            actions.AddComponentParameter(555, "Icon", CanSave || !HasVisibleValidationErrors
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>");
            actions.CloseComponent();
            actions.AddMarkupContent(556, "\n            ");
            actions.OpenElement(557, "span");
            actions.AddContent(558, SaveReadinessText);
            actions.CloseElement();
            actions.CloseElement();
            actions.AddMarkupContent(559, "\n        ");

            // MudSpacer takes up the free space, pushing Cancel and Save to the far end of the
            // action row.
            actions.OpenComponent<MudSpacer>(560);
            actions.CloseComponent();
            actions.AddMarkupContent(561, "\n        ");

            actions.OpenComponent<MudButton>(562);
            actions.AddComponentParameter(563, "Variant", Variant.Text);
            actions.AddComponentParameter(564, "Disabled", IsSaving);
            // Cancel calls RequestCancelAsync, like the header close button, but is disabled while
            // IsSaving is true.
            actions.AddComponentParameter(565, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCancelAsync));
            actions.AddAttribute(566, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(567, "Cancel");
            }));
            actions.CloseComponent();
            actions.AddMarkupContent(568, "\n        ");

            actions.OpenComponent<MudTooltip>(569);
            actions.AddComponentParameter(570, "Text", SaveReadinessText);
            // The tooltip is disabled whenever rows exist or a save is running. It therefore shows
            // SaveReadinessText only while the sheet is empty and idle, which is also when the
            // Save button is disabled.
            actions.AddComponentParameter(571, "Disabled", _rows.Count > 0 || IsSaving);
            actions.AddAttribute(572, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenElement(573, "span");
                tooltip.OpenComponent<MudButton>(574);
                tooltip.AddComponentParameter(575, "Variant", Variant.Filled);
                tooltip.AddComponentParameter(576, "Color", Color.Primary);
                // Save is disabled only when _rows is empty or IsSaving is true. The readiness
                // state shown in the bar does not enter this condition.
                tooltip.AddComponentParameter(577, "Disabled", _rows.Count == 0 || IsSaving);
                tooltip.AddComponentParameter(578, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                tooltip.AddAttribute(579, "ChildContent", (RenderFragment)(label =>
                {
                    // While saving, the button shows an indeterminate spinner and "Saving...",
                    // then returns early so the normal label is not added. The two label branches
                    // use separate sequence numbers (580 to 585 versus 586).
                    if (IsSaving)
                    {
                        label.OpenComponent<MudProgressCircular>(580);
                        label.AddComponentParameter(581, "Indeterminate", true);
                        label.AddComponentParameter(582, "Size", Size.Small);
                        label.AddComponentParameter(583, "Class", "mr-2");
                        label.CloseComponent();
                        label.AddMarkupContent(584, "\n                        ");
                        label.AddMarkupContent(585, "<span>Saving...</span>");
                        return;
                    }
                    label.AddMarkupContent(586, "<span>Save Bulk Products</span>");
                }));
                tooltip.CloseComponent();
                tooltip.CloseElement();
            }));
            actions.CloseComponent();
        }));
        // This closes the MudDialog root. Anything added after this point renders outside the
        // dialog component.
        builder.CloseComponent();

        builder.AddMarkupContent(587, "\n\n\n");
        // The stylesheet is emitted as raw markup in this component's tree, as a plain style
        // element whose rules apply by class name across the page. It defines the ten- and
        // nine-track sheet grids with a 1420px minimum width, the sticky header row, and the tints
        // for odd rows and has-error rows. It also defines the seven-track variant card and the
        // eight-track details grid. At 900px or narrower, most of these grids collapse to one
        // column and the sheet minimum drops to 1180px, with horizontal overflow handled inside
        // .bulk-sheet-scroll.
        builder.AddMarkupContent(588, """
        <style>
            .bulk-product-dialog {
                min-width: min(1120px, calc(100vw - 72px));
                color: var(--mud-palette-text-primary);
            }

            .bulk-product-head {
                display: flex;
                align-items: flex-start;
                justify-content: space-between;
                gap: 18px;
                padding: 4px 0 18px;
            }

            .bulk-product-head span {
                color: var(--mud-palette-primary);
                font-size: .75rem;
                font-weight: 800;
                letter-spacing: .08em;
                text-transform: uppercase;
            }

            .bulk-product-head h2 {
                margin: 2px 0;
                font-size: 1.65rem;
                font-weight: 850;
            }

            .bulk-product-head p,
            .bulk-scope-pill small {
                color: var(--mud-palette-text-secondary);
            }

            .bulk-scope-pill,
            .bulk-result-card {
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-primary) 8%, var(--mud-palette-surface));
            }

            .bulk-scope-pill {
                display: flex;
                align-items: center;
                gap: 12px;
                min-width: 260px;
                padding: 12px 14px;
            }

            .bulk-step-strip {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 10px;
                margin-bottom: 14px;
            }

            .bulk-step-strip div {
                display: flex;
                align-items: center;
                gap: 10px;
                min-height: 52px;
                padding: 10px 12px;
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: var(--mud-palette-surface);
                color: var(--mud-palette-text-secondary);
                font-weight: 800;
            }

            .bulk-step-strip div.active {
                border-color: color-mix(in srgb, var(--mud-palette-primary) 55%, var(--mud-palette-lines-default));
                background: color-mix(in srgb, var(--mud-palette-primary) 11%, var(--mud-palette-surface));
                color: var(--mud-palette-text-primary);
            }

            .bulk-step-strip .mud-icon-root {
                color: var(--mud-palette-primary);
            }

            .bulk-defaults-card,
            .bulk-product-entry-card {
                padding: 14px;
                margin-bottom: 14px;
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: linear-gradient(135deg, color-mix(in srgb, var(--mud-palette-primary) 7%, var(--mud-palette-surface)), var(--mud-palette-surface));
            }

            .bulk-defaults-head,
            .bulk-product-entry-head {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 14px;
                margin-bottom: 12px;
            }

            .bulk-product-entry-head > div:last-child {
                display: flex;
                align-items: center;
                gap: 8px;
                flex-wrap: wrap;
            }

            .bulk-product-entry-head small {
                display: block;
                margin-top: 4px;
                color: var(--mud-palette-text-secondary);
                font-weight: 600;
            }

            .bulk-defaults-head small {
                display: block;
                margin-top: 4px;
                color: var(--mud-palette-text-secondary);
                font-weight: 600;
            }

            .bulk-default-actions {
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 8px;
                flex-wrap: wrap;
            }

            .bulk-entry-actions {
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 8px;
                flex-wrap: wrap;
            }

            .bulk-add-row-button {
                min-width: 118px;
                font-weight: 850;
                color: var(--mud-palette-primary-text) !important;
            }

            .bulk-add-row-button .mud-button-label,
            .bulk-add-row-button .mud-button-label span,
            .bulk-add-variant-button .mud-button-label,
            .bulk-add-variant-button .mud-button-label span {
                color: var(--mud-palette-primary-text) !important;
                font-weight: 850;
            }

            .bulk-defaults-head > div > span,
            .bulk-product-entry-head > div:first-child > span {
                color: var(--mud-palette-primary);
                font-size: .72rem;
                font-weight: 850;
                letter-spacing: .08em;
                text-transform: uppercase;
            }

            .bulk-defaults-head strong,
            .bulk-product-entry-head strong {
                display: block;
                margin-top: 2px;
                font-size: 1rem;
            }

            .bulk-defaults-grid {
                display: grid;
                grid-template-columns: minmax(230px, 1.25fr) minmax(230px, 1.2fr) repeat(2, minmax(140px, .7fr));
                gap: 10px;
                align-items: start;
            }

            .bulk-defaults-summary {
                display: flex;
                align-items: center;
                gap: 10px;
                margin-top: 12px;
                padding: 10px 12px;
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-success) 10%, var(--mud-palette-surface));
                border: 1px solid color-mix(in srgb, var(--mud-palette-success) 38%, var(--mud-palette-lines-default));
                color: var(--mud-palette-text-primary);
                font-weight: 700;
            }

            .bulk-defaults-summary .mud-icon-root {
                color: var(--mud-palette-success);
            }

            .bulk-entry-hint {
                display: flex;
                align-items: center;
                gap: 10px;
                padding: 10px 12px;
                border-radius: 8px;
                border: 1px dashed color-mix(in srgb, var(--mud-palette-primary) 40%, var(--mud-palette-lines-default));
                background: color-mix(in srgb, var(--mud-palette-primary) 5%, var(--mud-palette-surface));
                color: var(--mud-palette-text-secondary);
                font-weight: 750;
            }

            .bulk-entry-hint .mud-icon-root {
                color: var(--mud-palette-primary);
            }

            .bulk-preview-head {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
            }

            .bulk-preview-head div,
            .bulk-result-card div {
                display: flex;
                flex-direction: column;
                gap: 2px;
            }

            .bulk-primary-entry-actions {
                display: flex;
                align-items: center;
                gap: 10px;
                flex-wrap: wrap;
                margin: 12px 0 4px;
            }

            .bulk-primary-entry-actions > span {
                color: var(--mud-palette-text-secondary);
                font-weight: 700;
            }

            .bulk-import-stats {
                display: grid;
                grid-template-columns: repeat(4, minmax(0, 1fr));
                gap: 10px;
                margin-bottom: 12px;
            }

            .bulk-import-stats div {
                display: grid;
                grid-template-columns: 36px 1fr;
                align-items: center;
                gap: 4px 10px;
                min-height: 72px;
                padding: 12px;
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: linear-gradient(135deg, color-mix(in srgb, var(--mud-palette-primary) 9%, var(--mud-palette-surface)), var(--mud-palette-surface));
            }

            .bulk-import-stats .mud-icon-root {
                grid-row: span 2;
                width: 34px;
                height: 34px;
                padding: 7px;
                border-radius: 8px;
                color: var(--mud-palette-primary-text);
                background: var(--mud-palette-primary);
            }

            .bulk-import-stats span {
                color: var(--mud-palette-text-secondary);
                font-size: .74rem;
                font-weight: 800;
                letter-spacing: .04em;
                text-transform: uppercase;
            }

            .bulk-import-stats strong {
                font-size: 1.35rem;
                line-height: 1;
            }

            .bulk-preview-wrap {
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                overflow: hidden;
                background: var(--mud-palette-surface);
            }

            .bulk-sheet-wrap {
                box-shadow: 0 14px 34px color-mix(in srgb, var(--mud-palette-primary) 10%, transparent);
            }

            .bulk-preview-head {
                padding: 12px 14px;
                border-bottom: 1px solid var(--mud-palette-lines-default);
                background: color-mix(in srgb, var(--mud-palette-primary) 5%, var(--mud-palette-surface));
            }

            .bulk-preview-controls {
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 4px;
                color: var(--mud-palette-text-secondary);
                font-size: .86rem;
                font-weight: 700;
            }

            .bulk-page-size {
                width: 86px;
                margin-right: 4px;
            }

            .bulk-card-list {
                display: flex;
                flex-direction: column;
                gap: 10px;
                max-height: 48vh;
                padding: 12px;
                overflow: auto;
            }

            .bulk-sheet-scroll {
                max-height: 56vh;
                overflow: auto;
                background: color-mix(in srgb, var(--mud-palette-background) 45%, var(--mud-palette-surface));
            }

            .bulk-sheet-footer {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
                padding: 8px 12px;
                border-top: 1px solid var(--mud-palette-lines-default);
                background: color-mix(in srgb, var(--mud-palette-primary) 5%, var(--mud-palette-surface));
                color: var(--mud-palette-text-secondary);
                font-size: .84rem;
                font-weight: 750;
            }

            .bulk-sheet-grid {
                display: grid;
                grid-template-columns: 46px minmax(250px, 1.22fr) minmax(250px, 1.08fr) 104px 108px minmax(250px, 1.12fr) 82px 58px 140px 76px;
                gap: 8px;
                align-items: center;
                min-width: 1420px;
            }

            .bulk-sheet-grid.without-food {
                grid-template-columns: 46px minmax(250px, 1.22fr) minmax(250px, 1.08fr) 104px minmax(250px, 1.12fr) 82px 58px 140px 76px;
            }

            .bulk-sheet-head-row {
                position: sticky;
                top: 0;
                z-index: 2;
                padding: 10px 12px;
                border-bottom: 1px solid var(--mud-palette-lines-default);
                background: color-mix(in srgb, var(--mud-palette-primary) 8%, var(--mud-palette-surface));
                color: var(--mud-palette-text-secondary);
                font-size: .72rem;
                font-weight: 850;
                letter-spacing: .04em;
                text-transform: uppercase;
            }

            .bulk-sheet-row {
                padding: 10px 12px;
                border-bottom: 1px solid var(--mud-palette-lines-default);
                background: var(--mud-palette-surface);
            }

            .bulk-sheet-row:nth-child(odd) {
                background: color-mix(in srgb, var(--mud-palette-primary) 3%, var(--mud-palette-surface));
            }

            .bulk-sheet-row.has-error {
                background: color-mix(in srgb, var(--mud-palette-error) 7%, var(--mud-palette-surface));
            }

            .bulk-main-product-group {
                min-width: 1420px;
                padding: 8px;
                border: 1px solid color-mix(in srgb, var(--mud-palette-primary) 18%, var(--mud-palette-lines-default));
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-background) 35%, var(--mud-palette-surface));
            }

            .bulk-row-no {
                width: 32px;
                height: 32px;
                display: grid;
                place-items: center;
                border-radius: 8px;
                background: var(--mud-palette-primary);
                color: var(--mud-palette-primary-text);
                font-weight: 850;
            }

            .bulk-sheet-actions {
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 2px;
            }

            .bulk-sheet-details {
                display: grid;
                grid-template-columns: repeat(6, minmax(150px, 1fr));
                gap: 8px;
                min-width: 1420px;
                margin: 8px 0 0;
                padding: 10px;
                border-radius: 8px;
                border: 1px dashed var(--mud-palette-lines-default);
                background: color-mix(in srgb, var(--mud-palette-primary) 4%, var(--mud-palette-surface));
            }

            .bulk-variant-builder {
                grid-column: 1 / -1;
                padding: 12px;
                border: 1px solid color-mix(in srgb, var(--mud-palette-primary) 35%, var(--mud-palette-lines-default));
                border-radius: 8px;
                background: linear-gradient(135deg, color-mix(in srgb, var(--mud-palette-primary) 8%, var(--mud-palette-surface)), var(--mud-palette-surface));
            }

            .bulk-variant-builder-head {
                display: flex;
                align-items: flex-start;
                justify-content: space-between;
                gap: 12px;
                margin-bottom: 10px;
            }

            .bulk-variant-head-actions {
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 8px;
                flex-wrap: wrap;
            }

            .bulk-variant-builder-head > div:first-child {
                display: flex;
                flex-direction: column;
                gap: 2px;
            }

            .bulk-variant-builder-head > div:first-child > span {
                color: var(--mud-palette-text-secondary);
                font-size: .82rem;
                font-weight: 650;
            }

            .bulk-variant-chip-list {
                display: flex;
                align-items: center;
                gap: 8px;
                flex-wrap: wrap;
                margin-bottom: 10px;
            }

            .bulk-variant-empty {
                padding: 12px;
                border: 1px dashed var(--mud-palette-lines-default);
                border-radius: 8px;
                color: var(--mud-palette-text-secondary);
                font-weight: 650;
                background: color-mix(in srgb, var(--mud-palette-background) 48%, var(--mud-palette-surface));
            }

            .bulk-variant-list {
                display: flex;
                flex-direction: column;
                gap: 10px;
            }

            .bulk-variant-card {
                display: grid;
                grid-template-columns: minmax(210px, 1.15fr) repeat(2, minmax(130px, .6fr)) minmax(210px, .9fr) minmax(210px, 1fr) repeat(2, minmax(120px, .5fr));
                gap: 8px;
                align-items: start;
                padding: 10px;
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: var(--mud-palette-surface);
            }

            .bulk-variant-pos-barcode {
                min-height: 64px;
                padding: 9px 11px;
                border: 1px solid color-mix(in srgb, var(--mud-palette-primary) 34%, var(--mud-palette-lines-default));
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-primary) 7%, var(--mud-palette-surface));
            }

            .bulk-variant-pos-barcode span {
                display: block;
                color: var(--mud-palette-text-secondary);
                font-size: .7rem;
                font-weight: 850;
                letter-spacing: .04em;
                text-transform: uppercase;
            }

            .bulk-variant-pos-barcode strong {
                display: block;
                margin-top: 3px;
                color: var(--mud-palette-text-primary);
                font-size: .96rem;
            }

            .bulk-variant-pos-barcode small {
                display: block;
                margin-top: 2px;
                color: var(--mud-palette-text-secondary);
                font-weight: 650;
            }

            .bulk-variant-controls {
                grid-column: 1 / -1;
                display: flex;
                align-items: center;
                justify-content: flex-end;
                gap: 14px;
                flex-wrap: wrap;
                padding-top: 4px;
                border-top: 1px dashed var(--mud-palette-lines-default);
            }

            .bulk-variant-add-row {
                display: grid;
                grid-template-columns: minmax(220px, 1fr) 160px auto;
                gap: 8px;
                align-items: center;
            }

            .bulk-variant-button {
                min-height: 40px;
                width: 100%;
                min-width: 132px;
                justify-content: center;
                white-space: nowrap;
                font-size: .76rem;
                font-weight: 850;
                padding-inline: 8px;
                color: var(--mud-palette-primary) !important;
            }

            .bulk-variant-button .mud-button-label,
            .bulk-variant-button .mud-button-label span {
                color: var(--mud-palette-primary) !important;
                font-weight: 850;
            }

            .bulk-add-variant-button {
                color: var(--mud-palette-primary-text) !important;
            }

            .bulk-product-details-panel {
                grid-column: 1 / -1;
                display: flex;
                flex-direction: column;
                gap: 8px;
                margin-top: 8px;
                padding: 10px 12px;
                border: 1px solid color-mix(in srgb, var(--mud-palette-primary) 22%, var(--mud-palette-lines-default));
                border-radius: 8px;
                background: linear-gradient(135deg, color-mix(in srgb, var(--mud-palette-primary) 5%, var(--mud-palette-surface)), var(--mud-palette-surface));
            }

            .bulk-product-details-head {
                display: flex;
                align-items: center;
                gap: 10px;
            }

            .bulk-product-details-head .mud-icon-root {
                width: 32px;
                height: 32px;
                padding: 7px;
                border-radius: 8px;
                color: var(--mud-palette-primary-text);
                background: var(--mud-palette-primary);
            }

            .bulk-product-details-head div {
                display: flex;
                flex-direction: column;
                gap: 1px;
            }

            .bulk-product-details-head span {
                color: var(--mud-palette-text-secondary);
                font-size: .82rem;
                font-weight: 650;
            }

            .bulk-product-details-grid {
                display: grid;
                grid-template-columns: repeat(8, minmax(130px, 1fr));
                gap: 8px;
                align-items: center;
            }

            .bulk-empty-sheet {
                display: flex;
                align-items: center;
                gap: 14px;
                padding: 18px;
                border: 1px dashed color-mix(in srgb, var(--mud-palette-primary) 45%, var(--mud-palette-lines-default));
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-primary) 5%, var(--mud-palette-surface));
            }

            .bulk-empty-sheet > .mud-icon-root {
                width: 42px;
                height: 42px;
                padding: 9px;
                border-radius: 8px;
                color: var(--mud-palette-primary-text);
                background: var(--mud-palette-primary);
            }

            .bulk-empty-sheet div {
                display: flex;
                flex-direction: column;
                gap: 2px;
                flex: 1;
            }

            .bulk-empty-sheet span {
                color: var(--mud-palette-text-secondary);
                font-weight: 650;
            }

            .bulk-product-card {
                border: 1px solid var(--mud-palette-lines-default);
                border-radius: 8px;
                background: color-mix(in srgb, var(--mud-palette-primary) 3%, var(--mud-palette-surface));
                padding: 12px;
            }

            .bulk-product-card.has-error {
                border-color: color-mix(in srgb, var(--mud-palette-error) 60%, var(--mud-palette-lines-default));
                background: color-mix(in srgb, var(--mud-palette-error) 7%, var(--mud-palette-surface));
            }

            .bulk-product-card-main {
                display: grid;
                grid-template-columns: 38px minmax(280px, 1.6fr) minmax(210px, .9fr) 42px;
                gap: 12px;
                align-items: start;
            }

            .bulk-product-number {
                width: 32px;
                height: 32px;
                border-radius: 999px;
                display: grid;
                place-items: center;
                background: var(--mud-palette-primary);
                color: var(--mud-palette-primary-text);
                font-weight: 850;
            }

            .bulk-product-main-fields {
                display: flex;
                flex-direction: column;
                gap: 8px;
            }

            .bulk-price-line {
                display: grid;
                grid-template-columns: 140px 1fr;
                gap: 8px;
            }

            .bulk-product-card-meta {
                display: flex;
                flex-direction: column;
                align-items: flex-start;
                gap: 6px;
                color: var(--mud-palette-text-secondary);
                font-size: .86rem;
                font-weight: 700;
                padding-top: 4px;
            }

            .bulk-more-grid {
                display: grid;
                grid-template-columns: repeat(5, minmax(140px, 1fr));
                gap: 8px;
                margin-top: 12px;
                padding-top: 12px;
                border-top: 1px dashed var(--mud-palette-lines-default);
            }

            .bulk-row-errors {
                display: flex;
                flex-wrap: wrap;
                gap: 6px;
                margin-top: 8px;
            }

            .bulk-row-errors span {
                border-radius: 999px;
                background: color-mix(in srgb, var(--mud-palette-error) 12%, var(--mud-palette-surface));
                color: var(--mud-palette-error);
                padding: 3px 8px;
                font-size: .75rem;
                font-weight: 750;
            }

            .bulk-result-card {
                margin-top: 14px;
                padding: 12px 14px;
            }

            .bulk-result-card p {
                margin: 6px 0 0;
                color: var(--mud-palette-error);
                font-size: .85rem;
            }

            .bulk-save-state {
                display: flex;
                align-items: center;
                gap: 8px;
                max-width: min(720px, 52vw);
                padding: 8px 10px;
                border-radius: 8px;
                font-size: .86rem;
                font-weight: 750;
            }

            .bulk-save-state.ready {
                border: 1px solid color-mix(in srgb, var(--mud-palette-success) 38%, var(--mud-palette-lines-default));
                background: color-mix(in srgb, var(--mud-palette-success) 9%, var(--mud-palette-surface));
                color: var(--mud-palette-text-primary);
            }

            .bulk-save-state.blocked {
                border: 1px solid color-mix(in srgb, var(--mud-palette-warning) 45%, var(--mud-palette-lines-default));
                background: color-mix(in srgb, var(--mud-palette-warning) 10%, var(--mud-palette-surface));
                color: var(--mud-palette-text-primary);
            }

            .bulk-save-state.ready .mud-icon-root {
                color: var(--mud-palette-success);
            }

            .bulk-save-state.blocked .mud-icon-root {
                color: var(--mud-palette-warning);
            }

            @media (max-width: 900px) {
                .bulk-product-dialog {
                    min-width: 0;
                }

                .bulk-product-head,
                .bulk-defaults-head,
                .bulk-product-entry-head {
                    flex-direction: column;
                    align-items: stretch;
                }

                .bulk-product-card-main,
                .bulk-price-line,
                .bulk-more-grid,
                .bulk-sheet-details,
                .bulk-import-stats,
                .bulk-defaults-grid,
                .bulk-step-strip {
                    grid-template-columns: 1fr;
                }

                .bulk-sheet-grid,
                .bulk-sheet-details,
                .bulk-main-product-group {
                    min-width: 1180px;
                }

                .bulk-variant-add-row {
                    grid-template-columns: 1fr;
                }

                .bulk-preview-controls {
                    justify-content: flex-start;
                    flex-wrap: wrap;
                }

                .bulk-sheet-footer,
                .bulk-variant-builder-head {
                    flex-direction: column;
                    align-items: stretch;
                }

                .bulk-variant-card {
                    grid-template-columns: 1fr;
                }

                .bulk-product-details-grid {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """);
    }
}
