/*
 * Lists the school classes of the current license from local storage, sorted by class type and
 * then name, and lets users add, modify or delete them. The list loads on initialization and
 * reloads whenever a successful SuccessfulActionModel arrives through the weak reference
 * messenger, which is how changes saved elsewhere reach this page. Right-clicking a row opens a
 * menu built from the user's roles. Delete asks for confirmation, calls the server, synchronises
 * local classes and reloads the list, sending loader and alert messages through the same
 * messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Processors;

namespace Galrotro.UILibrary.Components.Pages.Class;


[Authorize]
[Route("/Classes/ViewClass")]
public partial class ViewClass : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    #region Constructor and Initializers

    [Inject]
    private DialogService DialogService { get; set; }
    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject]
    private IHttpClientService HttpClient { get; set; }
    [Inject]
    private IClientServerSynchronise Sync { get; set; }
    [Inject]
    private UserLocalData SessionVariables { get; set; }
    [Inject]
    private ContextMenuService ContextMenuService { get; set; }

    /// <summary>
    /// Starts empty, so the page has no rows until the first local query completes.
    /// </summary>
    private List<SchoolClassesModel> _allClasses = [];

    protected override async Task OnInitializedAsync()
    {
        // Only classes of the session's license are kept. Classes with the same ClassType are
        // ordered by name, so "B" and "A" come out as A, B.
        _allClasses = (await ClassDb.Select(p=>p.LicenseId==SessionVariables.LicenseId)).OrderBy(p=>p.ClassType).ThenBy(p=>p.ClassName).ToList();
        // Register for success message refresh
        if (CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this) is false)
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
            {
                // Failed actions leave the current list untouched.
                if (w.IsActionSuccessful)
                {
                    _allClasses = (await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.ClassType).ThenBy(p => p.ClassName).ToList();
                    // The message can be handled outside the component's render context, so the
                    // re-render goes through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
            });
    }
    #endregion

    #region Button Functions
    /// <summary>
    /// ClassId.Empty opens the dialog in add mode and any other id in modify mode. The dialog
    /// result is not used here; the list refreshes only through the success message handler.
    /// </summary>
    public async Task AddClass(ClassId id)
    {
        await DialogService.OpenAsync<AddModifyClassDialog>(
            id == ClassId.Empty ? "Add Class" : "Modify Class",
            new Dictionary<string, object>() { { "Id", id } },
            new DialogOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true });
    }
    #endregion

    #region Selector Functions

    private void RowRightClick(DataGridCellMouseEventArgs<SchoolClassesModel> obj)
    {
        // A user with neither role gets an empty menu.
        var items = new List<ContextMenuItem>();
        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.EditClass))
        {
            items.Add(new ContextMenuItem { Text = "Modify", Value = SchoolClassesModel.MenuItems.Modify, Icon = "edit" });
        }
        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.DeleteClass))
        {
            items.Add(new ContextMenuItem { Text = "Delete", Value = SchoolClassesModel.MenuItems.Delete, Icon = "delete_outline" });
        }

        // The menu callback is synchronous, so the async handler runs unawaited through
        // SafeFireAndForget.
        ContextMenuService.Open(obj, items, e => OnMenuItemClick(e).SafeFireAndForget());

        async Task OnMenuItemClick(MenuItemEventArgs e)
        {
            // Menu values of any other type are ignored.
            if (e.Value is SchoolClassesModel.MenuItems m)
            {
                if (m == SchoolClassesModel.MenuItems.Modify) await AddClass(obj.Data.Id);
                else if (m == SchoolClassesModel.MenuItems.Delete)
                {
                    // The class name is HTML-encoded because it is placed inside markup. "is true"
                    // treats a dismissed dialog (null) the same as No.
                    if (await DialogService.Confirm(
                        GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.ClassName)}</b> Class?"),
                        "Delete Class",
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
                        }) is true)
                    {
                        // The delete request is cancelled if it takes longer than two minutes.
                        var ct = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                        // Shows the loader while the request runs; it is hidden again once the
                        // response has been handled.
                        CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new ShowLoaderModel { ShowLoader = true });
                        QueryMessage? q = await HttpClient.HttpClientDelete<QueryMessage, ClassId>(obj.Data.Id, "Class", "Delete", ct);
                        // A null result means no usable response came back, so it is reported as a
                        // connection error rather than a server refusal.
                        if (q is null)
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                        else
                        {
                            if (q?.StatusCode is QueryMessage.Status.Success)
                            {
                                // Synchronising first means the reload below reads local data that
                                // has been brought in line with the server.
                                await Sync.SynchroniseClass();
                                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = q.Message });
                                _allClasses = (await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.ClassType).ThenBy(p => p.ClassName).ToList();
                                // Called directly because this handler runs from the component's
                                // own menu event.
                                StateHasChanged();
                            }
                            else
                                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = q.Message });
                        }
                        CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new ShowLoaderModel { ShowLoader = false });
                    }
                }
            }
        }
    }
    #endregion
}
