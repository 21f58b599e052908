/*
 * Shows the current license's student sales in a paged Radzen grid, with add/modify through a
 * dialog, delete through a right-click menu, and a date-range filter. On start-up it subscribes to
 * successful-action messages, loads license-scoped staff, student, unit and item lists, and loads
 * the first page. Every reload goes through LoadSales, which reads the shared `_expression`,
 * `_skip` and `_pageSize` state. After a successful action message or a delete, it starts
 * background sales and stock syncs, reloads the current page with a fresh total, and redraws.
 * Dispose drops the messenger subscription.
 */
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.UILibrary.Components.Pages.Sales;

namespace Galrotro.UILibrary.Components.Pages.Inventory;

[Route("/Inventory/Sales")]
[Authorize]
public partial class Sales : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    #region Fields

    /// <summary>
    /// Session roles decide which entries the row context menu offers.
    /// </summary>
    private List<ApplicationRoles.Roles> _roles = [];

    private IList<StudentSalesModel> _salesLists = new List<StudentSalesModel>();
    private IList<UnitModel> _unitLists = new List<UnitModel>();
    private IList<ItemsModel> _itemLists = new List<ItemsModel>();
    private IList<StaffModel> _staffList = new List<StaffModel>();
    private List<StudentDetailsModel> _studentList = new();

    private RadzenDataGrid<StudentSalesModel> _stockGrid;
    /// <summary>
    /// Filter shared by the page query and the count query in LoadSales. Initialisation sets it to
    /// the license only, and DateSearch replaces it with a license-plus-date filter.
    /// </summary>
    private Expression<Func<StudentSalesModel, bool>> _expression;

    /// <summary>
    /// Total row count for the pager, taken from the capped count query in LoadSales, so it never
    /// exceeds 5000.
    /// </summary>
    private int _count;
    private int _pageSize = 5, _skip;
    private List<SalesId> _stockListIds = new();

    /// <summary>
    /// Left at default, these mean "today" in DateSearch.
    /// </summary>
    private DateTime _startDate, _endDate;
    #endregion

    #region Properties

    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<ItemsModel> ItemDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentSalesModel> SalesDb { get; set; } = null!;
    [Inject] private IHttpClientService HttpClient { get; set; } = null!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private ContextMenuService ContextMenuService { get; set; } = null!;
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = null!;
    #endregion


    #region Lifecycle
    protected override async Task OnInitializedAsync()
    {
        // The guard keeps a second initialisation of the same instance from registering a second
        // handler for the same message type.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, w) =>
       {
           if (w.IsActionSuccessful)
           {
               // Both syncs start without being awaited, so the reload below reads the local store
               // as it stands now.
               Sync.SynchroniseStudentSales().SafeFireAndForget();
               Sync.SynchroniseStockBooks().SafeFireAndForget();
               // Stays on the current page, and passes true so the total is recounted after an add
               // or modify.
               await LoadSales(_skip, _pageSize, true);
               // InvokeAsync marshals the redraw onto the renderer, since the message handler may
               // run outside it.
               await InvokeAsync(StateHasChanged);
               DialogService.Close();
           }
       });

        _roles = SessionVariables.Roles();
        _studentList = await StudentDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _unitLists = await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _itemLists = await ItemDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _staffList = await StaffDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        // The lambda captures SessionVariables, so LicenseId is read each time the query runs, not
        // once here.
        _expression = p => p.LicenseId == SessionVariables.LicenseId;
        await LoadSales(_skip, _pageSize, true);
    }

    #endregion

    #region Grid
    private async Task Add(SalesId id)
    {
        // The returned result is discarded. The grid is refreshed by the SuccessfulActionModel
        // handler instead.
        _ = await DialogService.OpenAsync<AddModifyStudentSalesDialog>("Add | Modify Sales", new()
        {
            { "Id", id }
        }, new DialogOptions()
        {
            Resizable = true,
            Draggable = true,
            Width = "70%",
            Height = "70%",
            CloseDialogOnEsc = true,
            CloseDialogOnOverlayClick = false
        });
    }

    /// <summary>
    /// The menu is rebuilt on each click from the roles, so a user holding neither role gets an
    /// empty menu.
    /// </summary>
    private void RowRightClick(DataGridCellMouseEventArgs<StudentSalesModel> obj)
    {
        List<ContextMenuItem> menu = [];
        if (_roles.Contains(ApplicationRoles.Roles.ModifySalesPage))
        {
            menu.Add(new() { Text = "Modify", Value = 1, Icon = "edit" });
        }

        if (_roles.Contains(ApplicationRoles.Roles.DeleteSalesPage))
        {
            // Delete calls the server, so it is greyed out while offline.
            menu.Add(new() { Text = "Delete", Value = 2, Icon = "delete", Disabled = !SessionVariables.IsInternetAvailable });
        }

        // Each item's Value selects a case below: 1 reopens the dialog for the row's Id, 2
        // deletes.
        ContextMenuService.Open(obj, menu, async e =>
       {
           ContextMenuService.Close();
           switch (e.Value)
           {
               case 1:
                   await Add(obj.Data.Id);
                   break;

               case 2:
                   await Delete(obj);
                   break;

                   async Task Delete(DataGridCellMouseEventArgs<StudentSalesModel> obj)
                   {
                       bool? result = await DialogService.Confirm("Do you wish to delete this Sales?", "Delete Sales", new()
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

                       if (result ?? false)
                       {
                           // The server call is cancelled if it has not finished within two
                           // minutes.
                           CancellationToken cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                           // Every path after a confirmed delete reaches the matching hide-loader
                           // message at the end.
                           WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                           QueryMessage? query = await HttpClient.HttpClientDelete<QueryMessage, SalesId>(obj.Data.Id, "Sales", "DeleteStudentSales", cancellationTokenSource);
                           if (query is not null)
                           {
                               // For both Success and HttpError, the row is removed locally and a
                               // success notification shows the server's message.
                               if (query.StatusCode is QueryMessage.Status.Success or QueryMessage.Status.HttpError)
                               {
                                   _ = await SalesDb.Delete(p => p.Id == obj.Data.Id);
                                   Sync.SynchroniseStudentSales().SafeFireAndForget();
                                   Sync.SynchroniseStockBooks().SafeFireAndForget();
                                   WeakReferenceMessenger.Default.Send(new NotificationMessage { Summary = "Delete Sales", Detail = query.Message, Severity = NotificationSeverity.Success, CloseOnClick = true, Duration = 4000 });
                                   // Reloads the same offset with a recount, so the total reflects
                                   // the removed row.
                                   await LoadSales(_skip, _pageSize, true);
                                   StateHasChanged();
                               }
                               else
                               {
                                   WeakReferenceMessenger.Default.Send(new NotificationMessage { Summary = "Delete Sales", Detail = query.Message, Severity = NotificationSeverity.Warning, CloseOnClick = true, Duration = 4000 });

                               }
                           }
                           else
                           {
                               // A null result means no usable reply came back from the server.
                               WeakReferenceMessenger.Default.Send(new NotificationMessage { Summary = "Delete Sales", Detail = "Error connecting to server", Severity = NotificationSeverity.Error, CloseOnClick = true, Duration = 4000 });
                           }
                           WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                       }
                   }
           }
       });
    }

    #endregion

    #region Pagination

    private async Task PageChanged(PagerEventArgs obj)
    {
        _skip = obj.Skip;
        // No recount here, because paging does not change the filter or the total.
        await LoadSales(obj.Skip, _pageSize);
    }

    private async Task PageSizeChanged(int size)
    {
        _pageSize = size;
        // Returns to the first page, since the old offset may lie beyond the last page at the new
        // size.
        _skip = 0;
        await LoadSales(_skip, _pageSize, true);
    }

    #endregion

    #region Methods

    private async Task LoadSales(int skip, int limit, bool loadCount = false)
    {
        // One page ordered by Posted: `skip` rows are passed over and at most `limit` rows are
        // returned.
        IList<StudentSalesModel> studentSales = await SalesDb.Select(_expression, skip, limit, p => p.Posted);
        _salesLists = studentSales;
        if (loadCount)
        {
            // The count comes from a second query that includes only Id, capped at 5000 rows. For
            // example, 7200 matching sales give `_count` 5000.
            List<Expression<Func<StudentSalesModel, object>>> includes = Functions.GetIncludes<StudentSalesModel>([p => p.Id]);
            studentSales = await SalesDb.Include(_expression, includes, 0, 5000, p => p.Posted);
            // Keeps the ids of the matching sales up to the cap, and the count is taken from this
            // list.
            _stockListIds = [.. studentSales.Select(p => p.Id)];
            _count = _stockListIds.Count;
        }
    }

    private async Task DateSearch()
    {
        // An unset date falls back to today, so an empty search shows today's sales.
        DateTime startDate = _startDate == default ? DateTime.Today : _startDate,
        endDate = _endDate == default ? DateTime.Today : _endDate;
        // The three additions move the end date to 23:59:59 of the same day, so a midnight end
        // date still includes that whole day.
        endDate = endDate.AddHours(23);
        endDate = endDate.AddMinutes(59);
        endDate = endDate.AddSeconds(59);
        // The local start and end dates are captured, so later edits to the fields change nothing
        // until DateSearch runs again.
        _expression = p => p.LicenseId == SessionVariables.LicenseId && p.Posted >= startDate && p.Posted <= endDate;
        // A new filter starts from the first page, since the old offset may exceed the new result
        // set.
        _skip = 0;
        await LoadSales(_skip, _pageSize, true);
    }
    #endregion
}
