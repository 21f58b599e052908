using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Inventory;

/// <summary>
/// Represents the inventory items management page.
/// </summary>
[Authorize]
[Route("/Inventory/Items")]
public partial class Items : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Gets or sets the session variables for the local user.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;

    /// <summary>
    /// Gets or sets the unit database accessor for local data operations.
    /// </summary>
    [Inject] private ILocalDataAccess<UnitModel> UnitDb { get; set; } = null!;

    /// <summary>
    /// Gets or sets the item database accessor for local data operations.
    /// </summary>
    [Inject] private ILocalDataAccess<ItemsModel> ItemDb { get; set; } = null!;

    /// <summary>
    /// Gets or sets the HTTP client service for API calls.
    /// </summary>
    [Inject] private IHttpClientService HttpClient { get; set; } = null!;

    /// <summary>
    /// Gets or sets the client-server synchronization service.
    /// </summary>
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;

    /// <summary>
    /// Gets or sets the dialog service for displaying modal dialogs.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Gets or sets the context menu service for displaying context menus.
    /// </summary>
    [Inject] private ContextMenuService ContextMenuService { get; set; } = null!;

    /// <summary>
    /// Gets or sets the class database accessor for local data operations.
    /// </summary>
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;

    /// <summary>
    /// Field for the items grid reference.
    /// </summary>
    private RadzenDataGrid<ItemsModel> _itemGrid = null!;

    /// <summary>
    /// Field for roles of user.
    /// </summary>
    private List<ApplicationRoles.Roles> _roles = [];

    /// <summary>
    /// Field for list of items.
    /// </summary>
    private IList<ItemsModel> _itemLists = new List<ItemsModel>();

    /// <summary>
    /// Field for list of units.
    /// </summary>
    private IList<UnitModel> _unitLists = new List<UnitModel>();

    /// <summary>
    /// Field for list of classes.
    /// </summary>
    private List<SchoolClassesModel> _classList = new List<SchoolClassesModel>();

    /// <summary>
    /// Loads the items list asynchronously.
    /// </summary>
    private async Task LoadItems() => _itemLists = [.. await ItemDb.Select(p => p.LicenseId == SessionVariables.LicenseId)];

    /// <summary>
    /// Fires when the initialization of Items is done.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, w) =>
            {
                if (w.IsActionSuccessful)
                {
                    Sync.SynchroniseItems().SafeFireAndForget();
                    Sync.SynchroniseStockBooks().SafeFireAndForget();
                    await LoadItems();
                    await InvokeAsync(StateHasChanged);

                    DialogService.Close();
                }
            });
        }

        _roles = SessionVariables.Roles();

        _unitLists = [.. await UnitDb.Select(p => p.LicenseId == SessionVariables.LicenseId)];

        await LoadItems();

        _classList = [.. await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId)];
    }

    /// <summary>
    /// Performs add or modify action.
    /// </summary>
    /// <param name="id">The id of item</param>
    private async Task Add(ItemId id)
    {
        await DialogService.OpenAsync<AddModifyItemDialog>("Add | Modify Item", new Dictionary<string, object>
        {
            {"Id", id}

        }, new DialogOptions { Resizable = true, Draggable = true, Width = "70%", CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false });
    }

    /// <summary>
    /// Fires right click on context menu to enable, open, delete rows.
    /// </summary>
    /// <param name="obj">The grid args</param>
    private void RowRightClick(DataGridCellMouseEventArgs<ItemsModel> obj)
    {
        var contextOptions = new List<ContextMenuItem>();

        if (_roles.Contains(ApplicationRoles.Roles.InventoryUpdate))
        {
            contextOptions.Add(new ContextMenuItem { Text = obj.Data.IsVisible ? "Disable" : "Enable", Value = 1, Icon = obj.Data.IsVisible ? "visibility_off" : "visibility" });
            contextOptions.Add(new ContextMenuItem { Text = "Modify", Value = 2, Icon = "edit" });
        }
        if (_roles.Contains(ApplicationRoles.Roles.InventoryDelete))
        {
            contextOptions.Add(new ContextMenuItem { Text = "Delete", Value = 3, Icon = "delete", Disabled = !SessionVariables.IsInternetAvailable });
        }
        ContextMenuService.Open(obj, contextOptions, async e =>
        {
            ContextMenuService.Close();

            switch (e.Value)
            {
                case 1:
                    var row = obj.Data with { IsVisible = !obj.Data.IsVisible, LastModified = default };
                    await ItemDb.Update(row);
                    Sync.SynchroniseItems().SafeFireAndForget();
                    await LoadItems();
                    StateHasChanged();
                    break;
                case 2:
                    await Add(obj.Data.Id);
                    break;
                case 3:
                    var dialog = await DialogService.Confirm($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.Name)}</b> item?", "Delete Item", new ConfirmOptions()
                    { Resizable = false, Draggable = false, ShowTitle = true, ShowClose = true, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, CancelButtonText = "No", OkButtonText = "Delete" });

                    if (dialog != null && dialog.Value)
                    {
                        var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));

                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });

                        var message =
                            await HttpClient.HttpClientDelete<QueryMessage, ItemId>(obj.Data.Id, "Inventory", "DeleteItem", cts.Token);


                        if (message == null)
                        {
                            WeakReferenceMessenger.Default.Send(new NotificationMessage
                            {
                                Summary = "Delete Item",
                                Detail = "Error connecting to server",
                                Severity = NotificationSeverity.Error,
                                CloseOnClick = true,
                                Duration = 4000,
                            });

                        }
                        else
                        {
                            if (message.StatusCode == QueryMessage.Status.Success)
                            {
                                await ItemDb.Delete(p => p.Id == obj.Data.Id);

                                Sync.SynchroniseItems().SafeFireAndForget();

                                WeakReferenceMessenger.Default.Send(new NotificationMessage
                                {
                                    Summary = "Delete Item",
                                    Detail = message.Message,
                                    Severity = NotificationSeverity.Success,
                                    CloseOnClick = true,
                                    Duration = 4000,
                                });
                                await LoadItems();

                                StateHasChanged();
                            }
                            else
                            {
                                WeakReferenceMessenger.Default.Send(new NotificationMessage
                                {
                                    Summary = "Delete Item",
                                    Detail = message.Message,
                                    Severity = NotificationSeverity.Warning,
                                    CloseOnClick = true,
                                    Duration = 4000,
                                });
                            }
                        }

                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                    }

                    break;
            }
        });
    }
}
