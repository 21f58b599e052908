/*
 * A Blazor page for teachers that shows the affective types stored locally for the session's
 * license in a paged, filterable, sortable grid, and lets the user add, modify or delete them. On
 * initialization it reads the local store. If that store is empty and internet is available, it
 * starts background synchronisation and reloads once the affective sync finishes. A right-click
 * context menu offers Modify, which opens the same add/modify dialog as the top button, and
 * Delete, which asks for confirmation, calls the server, and on success removes the local row and
 * re-synchronises. After a dialog closes or a delete succeeds, the list is read again from the
 * local store and the page re-renders.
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
using System.Net.Http.Json;
using System.Threading;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Psychomotor;

/// <summary>
/// Only authenticated users can reach the page at the teacher affective route.
/// </summary>
[Authorize]
[Route("/Teacher/Affective")]
public class AffectiveTypes : ComponentBase
{

    /// <summary>
    /// Set by the reference capture in BuildRenderTree once the grid component exists, so it is not
    /// usable before the first render.
    /// </summary>
    private RadzenDataGrid<AffectiveTypesModel> _affectiveGrid = default!;
    /// <summary>
    /// LoadData replaces this list rather than filling it, and the grid gets the current reference
    /// on each render. A reload is only shown after the page renders again.
    /// </summary>
    private List<AffectiveTypesModel> _affectiveTypes = new List<AffectiveTypesModel>();
    [Inject] DialogService DialogService { get; set; } = default!;
    [Inject] ContextMenuService ContextMenuService { get; set; } = default!;
    [Inject] UIApplicationLayer.HttpClientServices.IHttpClientService HttpClient { get; set; } = default!;
    [Inject] IClientServerSynchronise Sync { get; set; } = default!;
    [Inject] UserLocalData SessionVariables { get; set; } = default!;
    [Inject] UIApplicationLayer.DataAccess.ILocalDataAccess<AffectiveTypesModel> AffectiveTypesDb { get; set; } = default!;

    /// <summary>
    /// The markup is built by hand, so each sequence number must stay a fixed literal that is
    /// unique within its builder. Blazor's diffing matches elements by these numbers, so
    /// renumbering or reusing them when adding controls can cause wrong updates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Affective Psychomotor");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "col-lg-6 p-3");
            content.OpenComponent<RadzenButton>(5);
            // Passes AffectiveId.Empty as the dialog's Id parameter, while the context menu's
            // Modify passes the clicked row's Id.
            content.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => AddModifyAffectiveType(AffectiveId.Empty)));
            content.AddComponentParameter(7, "Text", "Add | Modify | Delete Affective Type");
            content.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Secondary);
            content.AddComponentParameter(9, "Icon", "library_add");
            content.AddComponentParameter(10, "ButtonType", ButtonType.Button);
            content.AddComponentParameter(11, "Shade", Shade.Light);
            content.AddComponentParameter(12, "Variant", Variant.Filled);
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(13, "<hr class=\"mb-3\">");

            content.OpenComponent<RadzenDataGrid<AffectiveTypesModel>>(14);
            content.AddComponentParameter(15, "AllowFiltering", true);
            content.AddComponentParameter(16, "FilterPopupRenderMode", PopupRenderMode.Initial);
            content.AddComponentParameter(17, "AllowPaging", true);
            content.AddComponentParameter(18, "PageSize", 5);
            content.AddComponentParameter(19, "ShowPagingSummary", true);
            content.AddComponentParameter(20, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 15, 20, 50 });
            content.AddComponentParameter(21, "ColumnWidth", "200px");
            content.AddComponentParameter(22, "AllowSorting", true);
            // Binds the list instance held at render time. A reload reaches the grid only through
            // a later StateHasChanged.
            content.AddComponentParameter(23, "Data", (IEnumerable<AffectiveTypesModel>)_affectiveTypes);
            content.AddComponentParameter(24, "AllowAlternatingRows", true);
            // Right-clicking any cell opens the Modify/Delete menu for that cell's row.
            content.AddComponentParameter(25, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<AffectiveTypesModel>>(this, RowRightClick));
            content.AddComponentParameter(26, "ShowEmptyMessage", true);
            content.AddComponentParameter(27, "EmptyText", "No records to display.");
            content.AddAttribute(28, "EmptyTemplate", (RenderFragment)(empty =>
            {
                empty.AddMarkupContent(29, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>");
            }));
            content.AddAttribute(30, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<AffectiveTypesModel>>(31);
                // No property is bound; the cell text comes entirely from the Template below.
                columns.AddComponentParameter(32, "Property", null);
                columns.AddComponentParameter(33, "Title", "#");
                columns.AddComponentParameter(34, "Template", (RenderFragment<AffectiveTypesModel>)(data => cell =>
                {
                    // Shows the row's position in the whole loaded list plus one, not its place on
                    // the current page or in the sorted view. For example, the fourth loaded item
                    // shows 4 even on page two or after sorting. Each cell does a linear search by
                    // Id, and an Id not in the list would show 0.
                    cell.AddContent(35, _affectiveTypes.FindIndex(p => p.Id == data.Id) + 1);
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<AffectiveTypesModel>>(36);
                columns.AddComponentParameter(37, "Property", null);
                columns.AddComponentParameter(38, "Title", "Name");
                columns.AddComponentParameter(39, "Template", (RenderFragment<AffectiveTypesModel>)(data => cell =>
                {
                    cell.AddContent(40, data.Name);
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<AffectiveTypesModel>>(41);
                columns.AddComponentParameter(42, "Property", null);
                columns.AddComponentParameter(43, "Title", "Group");
                columns.AddComponentParameter(44, "Template", (RenderFragment<AffectiveTypesModel>)(item => cell =>
                {
                    cell.AddContent(45, item.Group);
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<AffectiveTypesModel>>(46);
                columns.AddComponentParameter(47, "Property", null);
                columns.AddComponentParameter(48, "Title", "Last Modified");
                columns.AddComponentParameter(49, "Template", (RenderFragment<AffectiveTypesModel>)(item => cell =>
                {
                    // Formats with the current culture as abbreviated weekday, two-digit day,
                    // abbreviated month, comma and four-digit year.
                    cell.AddContent(50, item.LastModified.ToString("ddd dd MMM, yyyy"));
                }));
                columns.CloseComponent();
            }));
            content.AddComponentReferenceCapture(51, grid => _affectiveGrid = (RadzenDataGrid<AffectiveTypesModel>)grid);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task LoadData()
    {
        // Reads at most 5000 rows whose LicenseId matches the session's license, so a larger set
        // would be cut short.
        _affectiveTypes = await AffectiveTypesDb.Select(p => p.LicenseId == SessionVariables.LicenseId, limit: 5000);
    }
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
        // Only an empty local result while online triggers synchronisation. A non-empty local
        // store is shown as it is, without syncing.
        if (_affectiveTypes.Count <= 0 && SessionVariables.IsInternetAvailable)
        {
            // Not awaited, so initialization ends and the page first renders the empty list.
            // Exceptions from the sync do not propagate here.
            SynchroniseAffectiveAndReload().SafeFireAndForget();
            // Runs alongside the affective sync, and nothing reloads this page after it completes.
            Sync.SynchronisePsychomotor().SafeFireAndForget();
        }
    }
    private async Task SynchroniseAffectiveAndReload()
    {
        // The sync must finish before LoadData, or the reload would read the still-empty store.
        await Sync.SynchroniseAffective();
        await LoadData();
        // InvokeAsync is used because this runs fire-and-forget and may resume outside the
        // renderer's synchronisation context.
        await InvokeAsync(StateHasChanged);
    }
    private void RowRightClick(DataGridCellMouseEventArgs<AffectiveTypesModel> obj)
    {
        // The Value numbers are what the switch below dispatches on: 1 is Modify, 2 is Delete.
        var contextMenuItems = new List<ContextMenuItem>
        {
            new()
            {
                Text = "Modify",
                Value = 1,
                Icon = "edit"
            },
            {
                new()
                {
                    Text = "Delete",
                    Value = 2,
                    Icon = "delete",
                    Disabled = !SessionVariables.IsInternetAvailable
                }
            }
        };
        ContextMenuService.Open(obj, contextMenuItems, async e =>
        {
            // Closes the menu before any dialog opens, so it does not stay over the confirmation.
            ContextMenuService.Close();
            switch (e.Value)
            {
                case 2:
                    //Delete
                    var confirmResult = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{obj.Data.Name}</b> Affective Type?"),
                        "Delete Affective", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, 
                        CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" });
                    // A null result, from closing by Esc, overlay click or the close button,
                    // counts as No.
                    if (confirmResult.GetValueOrDefault())
                    {

                        // The server delete call is given a two-minute timeout through this token.
                        var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                        // Shows a global loader through the messenger. The matching hide message
                        // comes after all three result branches.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
                        QueryMessage? t = await HttpClient.HttpClientDelete<QueryMessage?, AffectiveId>(obj.Data.Id, "AffectivePsychomotor", "DeleteAffectiveType", cts.Token);
                        // A null reply is reported as a connection error, and the local row is
                        // kept.
                        if (t == null)
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete Affective",
                                Detail = "Error connecting to server",
                                Severity = NotificationSeverity.Error,
                                CloseOnClick = true,
                                Duration = 4000
                            });
                        else if (t.StatusCode == QueryMessage.Status.Success || t.StatusCode == QueryMessage.Status.OverWriting)
                        {
                            // The local row is removed only after the server reports Success or
                            // OverWriting, so local data does not drop records the server still
                            // holds.
                            await AffectiveTypesDb.Delete(p => p.Id == obj.Data.Id);
                            // Background syncs refresh local data from the server after the
                            // delete. They are not awaited before the reload below.
                            Sync.SynchroniseAffective().SafeFireAndForget();
                            Sync.SynchronisePsychomotor().SafeFireAndForget();
                            //Delete from local db and Send Message on completion
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete Affective",
                                Detail = t.Message,
                                Severity = NotificationSeverity.Success,
                                CloseOnClick = true,
                                Duration = 4000
                            });
                            // Re-reads the store so the deleted row disappears, then re-renders to
                            // pass the new list to the grid.
                            await LoadData();
                            StateHasChanged();
                        }
                        else
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete Affective",
                                Detail = t.Message,
                                Severity = NotificationSeverity.Warning,
                                CloseOnClick = true,
                                Duration = 4000
                            });
                        // Hides the loader whichever way the server replied.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                    }
                    break;
                // Modify opens the same dialog as the top button, but with the clicked row's Id.
                case 1:
                    //Modify
                    await AddModifyAffectiveType(obj.Data.Id);
                    break;
                default:
                    break;
            }

        });
    }
    /// <summary>
    /// Waits until the dialog closes, then always reloads and re-renders, whether the dialog saved,
    /// deleted or was cancelled.
    /// </summary>
    private async Task AddModifyAffectiveType(AffectiveId id)
    {
        await DialogService.OpenAsync<Components.Pages.Psychomotor.AddModifyAffectiveTypesDialog>("Add | Modify Affective Types",
                                                      new Dictionary<string, object>
                                                      { { "Id", id } },
                                                      new DialogOptions
                                                      {
                                                          Resizable = true,
                                                          Draggable = true,
                                                          CloseDialogOnEsc = true,
                                                          CloseDialogOnOverlayClick = false,
                                                      });
        await LoadData();
        // Uses InvokeAsync because this method is reached both from the button and from the
        // context menu callback.
        await InvokeAsync(StateHasChanged);
    }
}
