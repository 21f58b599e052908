/*
 * Shows a paged, filterable grid of stock postings for the signed-in user's license, with a nested
 * grid of line items under each row. OnInitializedAsync loads the roles, the unit, item and staff
 * lookups and the first page, and the render methods read those fields to resolve names and to
 * show or hide actions. Paging, page-size and date-filter events all feed into LoadStock, which
 * replaces the visible page and, when asked, rebuilds the full id list that drives the row count
 * and row numbers. Adds and edits run in AddModifyStockDialog; a SuccessfulActionModel message
 * from it triggers a sync, a reload and closing the dialog. Deletes go to the server first and
 * only then remove the local record.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.AAAComponent;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using Roles = CommonLibrary.Models.ApplicationRoles.Roles;

namespace Galrotro.UILibrary.Components.Pages.Inventory;

/// <summary>
/// Routable, authorization-protected page built entirely in C# through BuildRenderTree instead of
/// Razor markup.
/// </summary>
[Authorize]
[Route("/Inventory/Stocks")]
public class Stock : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Supplies the role list, the license id used in every query, and the online flag that enables
    /// or disables Delete.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; }
    [Inject] private ILocalDataAccess<ItemsModel> ItemDb { get; set; }
    [Inject] private ILocalDataAccess<StockModel> StockDb { get; set; }
    [Inject] private IHttpClientService HttpClient { get; set; }
    [Inject] private IClientServerSynchronise Sync { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private ContextMenuService ContextMenuService { get; set; }
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; }


    /// <summary>
    /// Filled once in OnInitializedAsync; an empty list hides the Add button and leaves the context
    /// menu with no items.
    /// </summary>
    private List<Roles> _roles = new();
    private IList<StockModel> _stockLists = new List<StockModel>();
    private IList<UnitModel> _unitLists = new List<UnitModel>();
    private IList<ItemsModel> _itemLists = new List<ItemsModel>();
    private IList<StaffModel> _staffList = new List<StaffModel>();

    /// <summary>
    /// Sequence numbers are fixed literals so the diffing algorithm can match frames between
    /// renders; they must not be computed or reused within one builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Stock Page")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenFieldset>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderStockContent);
        builder.CloseComponent();
    }

    private void RenderStockContent(RenderTreeBuilder builder)
    {
        // The Add button and its divider are emitted only with the AddStock role; the grid and
        // pager after it always render.
        if (_roles.Contains(Roles.AddStock))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-4 p-3");
            builder.OpenComponent<RadzenButton>(2);
            // StockId.Empty tells the dialog to create a new stock rather than load an existing
            // one.
            builder.AddComponentParameter(3, "Click",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(StockId.Empty)));
            builder.AddComponentParameter(4, "Text", "Add Stock");
            builder.AddComponentParameter(5, "ButtonStyle", ButtonStyle.Base);
            builder.AddComponentParameter(6, "Icon", "add_circle");
            builder.AddComponentParameter(7, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(8, "Shade", Shade.Default);
            builder.AddComponentParameter(9, "Variant", Variant.Filled);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(10, "<hr class=\"mb-3\">");
        }

        builder.OpenComponent<RadzenDataGrid<StockModel>>(11);
        builder.AddComponentParameter(12, "AllowFiltering", true);
        builder.AddComponentParameter(13, "FilterPopupRenderMode", PopupRenderMode.Initial);
        // The grid's own paging is off because PagerComponent below drives paging through
        // LoadStock; the grid only ever holds one page.
        builder.AddComponentParameter(14, "AllowPaging", false);
        builder.AddComponentParameter(15, "ColumnWidth", "200px");
        builder.AddComponentParameter(16, "AllowSorting", true);
        // Bound to the current page only, so sorting and filtering in the grid act on that page
        // and not on the whole result set.
        builder.AddComponentParameter(17, "Data", (IEnumerable<StockModel>)_stockLists);
        builder.AddComponentParameter(18, "AllowAlternatingRows", true);
        builder.AddComponentParameter(19, "CellContextMenu",
            EventCallback.Factory.Create<DataGridCellMouseEventArgs<StockModel>>(this, RowRightClick));
        builder.AddComponentParameter(20, "ShowEmptyMessage", true);
        builder.AddComponentParameter(21, "AllowColumnPicking", true);
        builder.AddComponentParameter(22, "AllowPickAllColumns", true);
        builder.AddComponentParameter(23, "EmptyText", "No records to display.");
        builder.AddAttribute(24, "EmptyTemplate", (RenderFragment)(empty => empty.AddMarkupContent(0,
            "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
        builder.AddAttribute(25, "HeaderTemplate", (RenderFragment)RenderDateFilters);
        builder.AddAttribute(26, "Template",
            (RenderFragment<StockModel>)(stock => details => RenderStockDetails(details, stock)));
        builder.AddAttribute(27, "Columns", (RenderFragment)RenderStockColumns);
        builder.CloseComponent();

        builder.OpenComponent<PagerComponent>(28);
        builder.AddComponentParameter(29, "PageSize", _pageSize);
        // _count is the total from the last counted load, not the size of the page shown.
        builder.AddComponentParameter(30, "Count", _count);
        builder.AddComponentParameter(31, "PageChanged", EventCallback.Factory.Create<PagerEventArgs>(this, PageChanged));
        builder.AddComponentParameter(32, "PageSizeChanged", EventCallback.Factory.Create<int>(this, PageSizeChanged));
        builder.CloseComponent();
    }

    private void RenderDateFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Gap", "1rem;");
        builder.AddComponentParameter(4, "Wrap", FlexWrap.Wrap);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            // The setter and expression lambdas keep two-way binding on the fields; DateSearch
            // later reads those fields.
            RenderDatePicker(stack, 0, "Start Date", _startDate, value => _startDate = value, () => _startDate);
            stack.AddMarkupContent(1, "|");
            RenderDatePicker(stack, 2, "End Date", _endDate, value => _endDate = value, () => _endDate);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by both pickers; every Change event, from either picker, reruns the date search.
    /// </summary>
    private void RenderDatePicker(RenderTreeBuilder builder, int sequence, string placeholder, DateTime value,
        Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
    {
        // A region resets sequence numbering inside it, so both calls can use 0 to 7 for their
        // inner frames without clashing in the parent's sequence space.
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDatePicker<DateTime>>(0);
        builder.AddComponentParameter(1, "Change", EventCallback.Factory.Create<DateTime?>(this, DateSearch));
        builder.AddComponentParameter(2, "Placeholder", placeholder);
        builder.AddComponentParameter(3, "DateFormat", "ddd dd MMM, yyyy");
        builder.AddComponentParameter(4, "ShowTime", false);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderStockDetails(RenderTreeBuilder builder, StockModel stock)
    {
        builder.OpenComponent<RadzenDataGrid<StockListModel>>(0);
        builder.AddComponentParameter(1, "AllowPaging", true);
        builder.AddComponentParameter(2, "PageSize", 5);
        builder.AddComponentParameter(3, "ColumnWidth", "200px");
        builder.AddComponentParameter(4, "AllowSorting", true);
        // The nested grid pages its own lines client-side, five at a time.
        builder.AddComponentParameter(5, "Data", stock.Stocks);
        builder.AddComponentParameter(6, "AllowAlternatingRows", true);
        builder.AddAttribute(7, "Columns", (RenderFragment)(columns => RenderStockListColumns(columns, stock)));
        builder.CloseComponent();
    }

    private void RenderStockListColumns(RenderTreeBuilder builder, StockModel stock)
    {
        builder.OpenComponent<RadzenDataGridColumn<StockListModel>>(0);
        builder.AddComponentParameter(1, "Width", "50px");
        builder.AddComponentParameter(2, "Title", "#");
        builder.AddAttribute(3, "Template", (RenderFragment<StockListModel>)(line => cell =>
            cell.AddContent(0, Functions.ToRomanNumeral(stock.Stocks.IndexOf(line) + 1, false).ToLowerInvariant())));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<StockListModel>>(4);
        builder.AddComponentParameter(5, "Title", "Item");
        builder.AddAttribute(6, "FooterTemplate",
            (RenderFragment)(footer => footer.AddMarkupContent(0, "<strong>Total</strong>")));
        builder.AddAttribute(7, "Template", (RenderFragment<StockListModel>)(line => cell =>
            cell.AddContent(0, _itemLists.FirstOrDefault(p => p.Id == line.ItemId)?.Name)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<StockListModel>>(8);
        builder.AddComponentParameter(9, "Title", "Unit");
        builder.AddComponentParameter(10, "Filterable", false);
        builder.AddComponentParameter(11, "Sortable", false);
        builder.AddAttribute(12, "FooterTemplate", (RenderFragment)(_ => { }));
        builder.AddAttribute(13, "Template", (RenderFragment<StockListModel>)(line => cell =>
            cell.AddContent(0, _unitLists.FirstOrDefault(p => p.Id == line.UnitId)?.Name)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<StockListModel>>(14);
        builder.AddComponentParameter(15, "Property", "Quantity");
        builder.AddComponentParameter(16, "Title", "Quantity");
        builder.AddComponentParameter(17, "Filterable", false);
        builder.AddComponentParameter(18, "Sortable", false);
        builder.AddAttribute(19, "FooterTemplate", (RenderFragment)(footer =>
        {
            footer.OpenElement(0, "strong");
            // The footer totals the quantity of every line of this stock, not only the five on the
            // current nested page.
            footer.AddContent(1, stock.Stocks.Sum(p => p.Quantity));
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderStockColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<StockModel>>(0);
        builder.AddComponentParameter(1, "Width", "50px");
        builder.AddComponentParameter(2, "Title", "#");
        builder.AddComponentParameter(3, "Filterable", false);
        builder.AddComponentParameter(4, "Sortable", false);
        builder.AddComponentParameter(5, "Groupable", false);
        builder.AddComponentParameter(6, "Reorderable", false);
        builder.AddComponentParameter(7, "TextAlign", TextAlign.Center);
        builder.AddAttribute(8, "Template", (RenderFragment<StockModel>)(stock => cell =>
            cell.AddContent(0, _stockListIds.FindIndex(p => p == stock.Id) + 1)));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<StockModel>>(9);
        builder.AddComponentParameter(10, "Title", "Date");
        builder.AddComponentParameter(11, "Filterable", false);
        builder.AddComponentParameter(12, "Sortable", false);
        builder.AddAttribute(13, "Template", (RenderFragment<StockModel>)(stock => cell =>
            cell.AddContent(0, stock.Posted.ToString("ddd dd MMM, yyyy"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<StockModel>>(14);
        builder.AddComponentParameter(15, "Title", "Posted By");
        builder.AddComponentParameter(16, "Filterable", true);
        builder.AddComponentParameter(17, "Sortable", true);
        builder.AddAttribute(18, "Template", (RenderFragment<StockModel>)(stock => cell =>
        {
            // Resolves the poster through the staff list loaded at start-up; an unknown id renders
            // an empty span.
            var staff = _staffList.FirstOrDefault(p => p.Id == stock.PostedBy);
            cell.OpenElement(0, "span");
            cell.AddContent(1, staff?.Fullname());
            cell.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // WeakReferenceMessenger throws if the same recipient registers twice for one message
        // type, so the check guards against a second initialisation of this instance.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async void (_, w) =>
            {
                // Only successful saves reload; a failed action leaves the grid and the open
                // dialog as they are.
                if (!w.IsActionSuccessful)
                {
                    return;
                }
                
                #pragma warning disable AsyncAwaitBestPractices
                // Both syncs run unawaited so the local reload and dialog close are not held up by
                // the server round trip.
                Sync.SynchroniseStock().SafeFireAndForget();
                Sync.SynchroniseStockBooks().SafeFireAndForget();
                #pragma warning restore AsyncAwaitBestPractices
                
                // Reloads at the current offset with the count, so a new posting updates the total
                // and row numbers.
                await LoadStock(_skip, _pageSize, true);
                // The message can arrive outside the renderer's synchronisation context, so the
                // re-render is marshalled through InvokeAsync.
                await InvokeAsync(StateHasChanged);
                // Closes the add or modify dialog that sent the success message.
                DialogService.Close();
            });

        _roles = SessionVariables.Roles();
        // Each lookup is capped at 5000 rows for the license and is loaded once; records added
        // later are not seen until the page is recreated.
        _unitLists = await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000, null);
        _itemLists = await ItemDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000, null);
        _staffList = await StaffDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000, null);
        // Must be set before the first LoadStock, since the field starts as null.
        _queryExpression = p => p.LicenseId == SessionVariables.LicenseId;
        await LoadStock(_skip, _pageSize, true);
    }

    /// <summary>
    /// Fetches one page ordered by Posted into _stockLists. With loadCount it runs a second query
    /// over up to 10000 matching stocks and keeps their ids in the same order, which sets _count
    /// and the cross-page row numbers. Without it, the previous id list and count stay in place.
    /// </summary>
    private async Task LoadStock(int skip, int limit, bool loadCount = false)
    {
        var stockList = await StockDb.Select(_queryExpression, skip, limit, p => p.Posted);
        _stockLists = stockList;
        if (loadCount)
        {
            var includes = Functions.GetIncludes<StockModel>(p => p.Id);
            stockList = await StockDb.Include(_queryExpression,
                includes, 0, 10000, p => p.Posted);
            // The id list is ordered by Posted in the same way as the page query so FindIndex
            // lines up with the rows shown.
            _stockListIds = stockList.Select(p => p.Id).ToList();
            _count = _stockListIds.Count;
        }
    }

    /// <summary>
    /// Only opens the dialog; the reload happens in the SuccessfulActionModel handler once the
    /// dialog reports a save.
    /// </summary>
    private async Task Add(StockId id)
    {
        await DialogService.OpenAsync<AddModifyStockDialog>("Add | Modify Stocks", new Dictionary<string, object>
        {
            { "Id", id }
        }, new DialogOptions
        {
            Draggable = true,
            Resizable = true,
            CloseDialogOnEsc = true,
            CloseDialogOnOverlayClick = false,
            Width = "70%",
            Height = "80%"
        });
    }

    private void RowRightClick(DataGridCellMouseEventArgs<StockModel> obj)
    {
        // Menu items appear only for the roles the user holds; with neither role, the menu opens
        // empty.
        var actions = new List<ContextMenuItem>();

        if (_roles.Contains(Roles.ModifyStock))
        {
            actions.Add(new ContextMenuItem
            {
                Text = "Modify",
                Value = 1,
                Icon = "edit"
            });
        }
        
        if (_roles.Contains(Roles.DeleteStock))
        {
            actions.Add(new ContextMenuItem
            {
                Text = "Delete",
                Value = 2,
                Icon = "delete",
                Disabled = !SessionVariables.IsInternetAvailable
            });
        }

        // The handler is async void, so an exception thrown inside it cannot be caught by the
        // caller.
        ContextMenuService.Open(obj, actions, async void (args) =>
        {
            ContextMenuService.Close();
            // The item Values 1 and 2 set above are parsed back here to pick the action.
            switch (int.Parse(args.Value.ToString()!))
            {
                case 1:
                    await Add(obj.Data.Id);
                    break;
                case 2:
                    var deleteAnswer = await DialogService.Confirm(
                        "Do you wish to delete this Stock?",
                        "Delete Stock",
                        new ConfirmOptions
                        {
                            Resizable = false,
                            Draggable = false,
                            CloseDialogOnEsc = true,
                            CloseDialogOnOverlayClick = true,
                            ShowClose = true,
                            ShowTitle = true,
                            CancelButtonText = "No",
                            OkButtonText = "Delete"
                        });

                    // Confirm returns a nullable bool; both No and dismissing the dialog, which
                    // gives null, cancel the delete.
                    if (deleteAnswer != true)
                    {
                        return;
                    }

                    // The request is abandoned after two minutes.
                    var serviceCancellationToken =
                        new CancellationTokenSource(TimeSpan.FromMinutes(2))
                            .Token;

                    // The loader is shown only after confirmation, so cancelling never leaves it
                    // visible.
                    WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });

                    var message =
                        await HttpClient.HttpClientDelete<QueryMessage, StockId>(obj.Data.Id,
                            "Inventory", "DeleteStock",
                            serviceCancellationToken);

                    // A null reply is treated as a failure to reach the server; the local record
                    // is kept.
                    if (message is null)
                    {
                        WeakReferenceMessenger.Default.Send(new NotificationMessage
                        {
                            Summary = "Delete Stock",
                            Detail = "Error connecting to server",
                            Severity = NotificationSeverity.Error,
                            CloseOnClick = true,
                            Duration = 4000
                        });
                    }
                    else if (message.StatusCode == QueryMessage.Status.Success)
                    {
                        // The local record is removed only after the server confirms, keeping the
                        // local store behind the server and never ahead of it.
                        await StockDb.Delete(p => p.Id == obj.Data.Id);
                        #pragma warning disable AsyncAwaitBestPractices
                        Sync.SynchroniseStockBooks().SafeFireAndForget();
                        Sync.SynchroniseStock().SafeFireAndForget();
                        #pragma warning restore AsyncAwaitBestPractices
                        
                        WeakReferenceMessenger.Default.Send(new NotificationMessage
                        {
                            Summary = "Delete Stock",
                            Detail = message.Message,
                            Severity = NotificationSeverity.Success,
                            CloseOnClick = true,
                            Duration = 4000
                        });
                        // Reloads with the count so the total and row numbers account for the
                        // removed stock.
                        await LoadStock(_skip, _pageSize, true);
                        StateHasChanged();
                    }
                    else
                    {
                        // Any other status from the server is shown as a warning with the server's
                        // own message.
                        WeakReferenceMessenger.Default.Send(new NotificationMessage
                        {
                            Summary = "Delete Stock",
                            Detail = message.Message,
                            Severity = NotificationSeverity.Warning,
                            CloseOnClick = true,
                            Duration = 4000
                        });
                    }

                    // Hides the loader after all three outcomes of the delete request.
                    WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                    break;
            }
        });
    }

    private async Task PageChanged(PagerEventArgs obj)
    {
        // The offset is kept so later reloads, such as after a save, stay on this page.
        _skip = obj.Skip;
        // The count is not reloaded here; the id list from the last counted load still numbers the
        // rows.
        await LoadStock(obj.Skip, _pageSize);
    }

    /// <summary>
    /// Changing the page size goes back to the first page and recounts, since the old offset may be
    /// past the new last page.
    /// </summary>
    private async Task PageSizeChanged(int size)
    {
        _pageSize = size;
        _skip = 0;
        await LoadStock(_skip, _pageSize, true);
    }

    private async Task DateSearch()
    {
        // An unset picker holds default(DateTime) and falls back to today.
        var startDate = _startDate == default ? DateTime.Today : _startDate;
        // The end date is pushed to 23:59:59 so the whole final day is included; an unset end date
        // covers today up to 23:59:59.
        var endDate = (_endDate == default ? DateTime.Today : _endDate)
            .AddHours(23)
            .AddMinutes(59)
            .AddSeconds(59);
        // Replaces the license filter set at start-up with a Posted range alone, which all later
        // paging and reloads use.
        _queryExpression = p => p.Posted >= startDate && p.Posted <= endDate;
        _skip = 0;
        await LoadStock(_skip, _pageSize, true);
    }

    /// <summary>
    /// _pageSize starts at 5 and is passed to both the pager and every LoadStock call; _skip is the
    /// current page offset.
    /// </summary>
    private int _pageSize = 5, _count, _skip;
    private List<StockId> _stockListIds = new();
    private Expression<Func<StockModel, bool>> _queryExpression = null!;
    private DateTime _startDate;
    private DateTime _endDate;
}
