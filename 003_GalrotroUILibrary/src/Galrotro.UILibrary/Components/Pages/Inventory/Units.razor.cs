/*
 * Shows the current license's inventory units in a paged, sortable grid and lets the user add,
 * modify or delete them as their roles allow. Initialization reads the roles from the session,
 * subscribes to SuccessfulActionModel messages and loads units from local storage. Add and Modify
 * open the same dialog; when a successful-action message later arrives, the subscription reloads
 * the list, closes the open dialog and re-renders. Deleting asks the server first, then removes
 * the local record, starts a background sync and reloads. Dispose drops the messenger
 * subscription.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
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

namespace Galrotro.UILibrary.Components.Pages.Inventory
{
    /// <summary>
    /// Represents a component to manage inventory units.
    /// </summary>
    [Route("/Inventory/Units")]
    [Authorize]
    public class Units : ComponentBase, IDisposable
    {
        // A page left behind stops hearing the saves of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

        /// <summary>
        /// Gets or sets the local user session data.
        /// </summary>
        [Inject] private UserLocalData SessionVariables { get; set; } = default!;

        /// <summary>
        /// Gets or sets the local data access interface for units.
        /// </summary>
        [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; } = default!;

        /// <summary>
        /// Gets or sets the HTTP client service interface.
        /// </summary>
        [Inject] private IHttpClientService HttpClient { get; set; } = default!;

        /// <summary>
        /// Gets or sets the client-server synchronization interface.
        /// </summary>
        [Inject] private IClientServerSynchronise Sync { get; set; } = default!;

        /// <summary>
        /// Gets or sets the dialog service for managing dialogs.
        /// </summary>
        [Inject] private DialogService DialogService { get; set; } = default!;

        /// <summary>
        /// Gets or sets the context menu service for displaying context menus.
        /// </summary>
        [Inject] private ContextMenuService ContextMenuService { get; set; } = default!;

        /// <summary>
        /// Roles read from the session in OnInitializedAsync; they decide whether the Add button is
        /// drawn and which context menu items are offered.
        /// </summary>
        List<ApplicationRoles.Roles> _roles = [];
        /// <summary>
        /// Assigned by the reference capture each time the grid component renders.
        /// </summary>
        RadzenDataGrid<UnitModel> _unitGrid = default!;
        /// <summary>
        /// Units for the session's license, replaced as a whole by LoadUnits; both the grid's Data
        /// and the row-number column read this list.
        /// </summary>
        IList<UnitModel> _unitLists = [];

        /// <summary>
        /// Builds the page layout: the add button and the grid of units.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each sequence number is a fixed literal tied to its place in this method, and
            // Blazor's diff matches frames between renders by it, so new frames need new unused
            // literals, never computed values.
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                // Without the AddUnit role neither the button nor the separator line below it is
                // rendered.
                if (_roles.Contains(ApplicationRoles.Roles.AddUnit))
                {
                    content.OpenElement(2, "div");
                    content.AddAttribute(3, "class", "col-lg-4 p-3");
                    content.OpenComponent<RadzenButton>(4);
                    // Passes UnitId.Empty as the dialog's Id, the same path Modify takes with a
                    // real unit id.
                    content.AddComponentParameter(5, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this,
                            new Func<MouseEventArgs, Task>(_ => Add(UnitId.Empty))));
                    content.AddComponentParameter(6, "Text", "Add Unit");
                    content.AddComponentParameter(7, "ButtonStyle", ButtonStyle.Info);
                    content.AddComponentParameter(8, "Icon", "add_circle");
                    content.AddComponentParameter(9, "ButtonType", ButtonType.Button);
                    content.AddComponentParameter(10, "Shade", Shade.Default);
                    content.AddComponentParameter(11, "Variant", Variant.Filled);
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(12, "\r\n        <hr class=\"mb-3\">");
                }

                content.OpenComponent<RadzenDataGrid<UnitModel>>(13);
                content.AddComponentParameter(14, "AllowFiltering", false);
                content.AddComponentParameter(15, "FilterPopupRenderMode", PopupRenderMode.Initial);
                content.AddComponentParameter(16, "AllowPaging", true);
                content.AddComponentParameter(17, "PageSize", 10);
                content.AddComponentParameter(18, "ColumnWidth", "200px");
                content.AddComponentParameter(19, "AllowSorting", true);
                // Passes the current list reference; after LoadUnits assigns a new list, the next
                // render hands the grid that new reference.
                content.AddComponentParameter(20, "Data", (IEnumerable<UnitModel>)_unitLists);
                content.AddComponentParameter(21, "AllowAlternatingRows", true);
                // A right-click on any cell opens the role-dependent menu for that cell's unit.
                content.AddComponentParameter(22, "CellContextMenu",
                    EventCallback.Factory.Create<DataGridCellMouseEventArgs<UnitModel>>(this,
                        new Action<DataGridCellMouseEventArgs<UnitModel>>(RowRightClick)));
                content.AddComponentParameter(23, "ShowEmptyMessage", true);
                content.AddComponentParameter(24, "EmptyText", "No records to display.");
                content.AddAttribute(25, "EmptyTemplate", (RenderFragment)(empty =>
                    empty.AddMarkupContent(26,
                        "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
                content.AddAttribute(27, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<UnitModel>>(28);
                    columns.AddComponentParameter(29, "Title", "#");
                    // The number is the unit's position in the loaded list plus one, found by a
                    // linear IndexOf for each row, so it follows load order rather than the sorted
                    // view: the third loaded unit shows 3 even after sorting moves it to the top.
                    columns.AddComponentParameter(30, "Template", (RenderFragment<UnitModel>)(data => row =>
                        row.AddContent(31, _unitLists.IndexOf(data) + 1)));
                    columns.CloseComponent();
                    columns.AddMarkupContent(32, "\r\n            ");

                    columns.OpenComponent<RadzenDataGridColumn<UnitModel>>(33);
                    columns.AddComponentParameter(34, "Property", "Name");
                    columns.AddComponentParameter(35, "Title", "Name");
                    columns.CloseComponent();
                    columns.AddMarkupContent(36, "\r\n            ");

                    columns.OpenComponent<RadzenDataGridColumn<UnitModel>>(37);
                    columns.AddComponentParameter(38, "Property", "Description");
                    columns.AddComponentParameter(39, "Title", "Description");
                    columns.CloseComponent();
                    columns.AddMarkupContent(40, "\r\n            ");

                    columns.OpenComponent<RadzenDataGridColumn<UnitModel>>(41);
                    columns.AddComponentParameter(42, "Title", "Added");
                    columns.AddComponentParameter(43, "Template", (RenderFragment<UnitModel>)(unit => row =>
                        row.AddContent(44, unit.Added.ToString("ddd dd MMM, yyyy"))));
                    columns.CloseComponent();
                }));
                // Keeps the latest grid instance in _unitGrid.
                content.AddComponentReferenceCapture(45, value => _unitGrid = (RadzenDataGrid<UnitModel>)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Loads units from the database.
        /// </summary>
        private async Task LoadUnits() => _unitLists =
            await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        /// <summary>
        /// Initializes asynchronously when the component is first initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // WeakReferenceMessenger throws if the same recipient registers twice for one message
            // type, so the guard keeps a repeated initialization from failing.
            if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
                WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, w) =>
                {
                    // Messages reporting failure are ignored, leaving the dialog open for the user
                    // to correct.
                    if (w.IsActionSuccessful)
                    {
                        await LoadUnits();
                        // Closes whichever dialog is open, such as the add/modify dialog whose
                        // save sent the message.
                        DialogService.Close();
                        // The message can arrive off the renderer's context, so the re-render is
                        // marshalled through InvokeAsync.
                        await InvokeAsync(StateHasChanged);
                    }
                });

            // Roles are set before the first await, so they are in place when rendering begins.
            _roles = SessionVariables.Roles();
            await LoadUnits();
        }

        /// <summary>
        /// Adds or modifies a unit with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the unit to add or modify.</param>
        private async Task Add(UnitId id) =>
            await DialogService.OpenAsync<AddModifyUnitsDialog>("Add | Modify Units", new() { { "Id", id } }, new()
            {
                Resizable = true, Draggable = true, Width = "70%", CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false
            });

        /// <summary>
        /// Handles right-click event for a row in the data grid, showing context menu options.
        /// </summary>
        /// <param name="obj">The event arguments containing data of the clicked cell.</param>
        private void RowRightClick(DataGridCellMouseEventArgs<UnitModel> obj)
        {
            // Values 1 and 2 below are the keys the switch uses to choose Modify or Delete; with
            // neither role the menu opens empty.
            List<ContextMenuItem> items = [];

            if (_roles.Contains(ApplicationRoles.Roles.EditUnit))
                items.Add(new() { Text = "Modify", Value = 1, Icon = "edit" });
            // Delete is offered but disabled when offline, because it goes through the server
            // before touching local data.
            if (_roles.Contains(ApplicationRoles.Roles.DeleteUnit))
                items.Add(new()
                    { Text = "Delete", Value = 2, Icon = "delete", Disabled = !SessionVariables.IsInternetAvailable });

            ContextMenuService.Open(obj, items, async e =>
            {
                // The menu is closed before any dialog opens so it does not remain on screen
                // behind it.
                ContextMenuService.Close();

                // The item's Value comes back as an object and is turned into an int via its
                // string form.
                switch (int.Parse(e.Value!.ToString()!))
                {
                    case 1:
                        await Add(obj.Data.Id);
                        break;
                    case 2:
                        // The name is HTML-encoded because the message is rendered as markup with
                        // bold tags; any result other than true, including dismissing the dialog,
                        // ends the delete.
                        if (await DialogService.Confirm($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.Name)} Unit</b>?",
                                "Delete Unit", new()
                                {
                                    Resizable = false, Draggable = false, CloseDialogOnEsc = true,
                                    CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true,
                                    CancelButtonText = "No", OkButtonText = "Delete"
                                }) != true) break;

                        // The server call is cancelled after two minutes.
                        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

                        // The loader shown here is hidden again after whichever of the three
                        // outcome notifications is sent.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });

                        // A null result is reported as a connection error; a non-null result with
                        // any status other than Success is shown as a warning carrying the
                        // server's message.
                        QueryMessage? result = await HttpClient.HttpClientDelete<QueryMessage, UnitId>(obj.Data.Id,
                            "Inventory", "DeleteUnit", cancellationToken);

                        if (result is not null)
                        {
                            if (result.StatusCode == QueryMessage.Status.Success)
                            {
                                // The local record is removed only after the server confirms the
                                // delete, so a failed server call leaves local data untouched.
                                await UnitDb.Delete(p => p.Id == obj.Data.Id);

                                // Synchronisation runs in the background without being awaited, so
                                // the notification and reload go ahead without waiting for it.
                                Sync.SynchroniseUnits().SafeFireAndForget();

                                WeakReferenceMessenger.Default.Send(new NotificationMessage
                                {
                                    Summary = "Delete Unit", Detail = result.Message, Severity = NotificationSeverity.Success,
                                    CloseOnClick = true, Duration = 4000
                                });

                                // Reloads from local storage, which no longer holds the deleted
                                // unit.
                                await LoadUnits();

                                // Re-renders so the grid shows the reloaded list.
                                StateHasChanged();
                            }
                            else
                                WeakReferenceMessenger.Default.Send(new NotificationMessage
                                {
                                    Summary = "Delete Unit", Detail = result.Message,
                                    Severity = NotificationSeverity.Warning,
                                    CloseOnClick = true, Duration = 4000
                                });
                        }
                        else
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete Unit", Detail = "Error connecting to server",
                                Severity = NotificationSeverity.Error, CloseOnClick = true, Duration = 4000
                            });

                        // Hidden before leaving the case so the loader does not stay up after the
                        // delete finishes.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                        break;
                }
            });
        }
    }
}
