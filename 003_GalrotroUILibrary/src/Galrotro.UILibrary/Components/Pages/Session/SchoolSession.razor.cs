/*
 * Shows the school sessions stored locally for the user's license and lets the user add, modify,
 * activate or delete them through dialogs and a right-click menu. On init it loads the list from
 * the local store and subscribes to success messages, so saves made on other pages reload it;
 * Dispose ends that subscription. Delete and activate call the server first, then resynchronise
 * local sessions, reload the list and broadcast an alert message. On init and on messages the list
 * is ordered by the active flag, but after delete or activate it is ordered by name.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Session;

[Authorize]
public partial class SchoolSession : IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    [Inject] private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private IHttpClientService HttpClient { get; set; }
    [Inject] private IClientServerSynchronization Sync { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }
    [Inject] private ContextMenuService ContextMenuService { get; set; }
    /// <summary>
    /// Starts as an empty list so the grid never sees null before the async load finishes.
    /// </summary>
    private List<SchoolSessionModel> _sessions = new();
    /// <summary>
    /// Stays null until OnInitializedAsync runs; RowRightClick reads it without a check.
    /// </summary>
    private List<Roles> _roles;

    protected override async Task OnInitializedAsync()
    {
        _roles = SessionVariables.Roles();
        // Ordering by a bool puts false first, so inactive sessions are listed above active ones.
        _sessions = (await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId))
            .OrderBy(p => p.IsSessionActive).ToList();

        // The messenger refuses a second registration of the same recipient for the same message
        // type, so this guards against registering twice.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            // The handler is an async lambda, so the messenger does not wait for the reload to
            // finish.
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
            {
                // Messages reporting a failed action are ignored and the list stays as it was.
                if (w.IsActionSuccessful)
                {
                    _sessions = (await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId))
                        .OrderBy(p => p.IsSessionActive).ToList();
                    
                    // The message can arrive outside the component's render context, so the
                    // re-render is sent through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
            });
        }
    }

    /// <summary>
    /// SessionId.Empty means a new session and picks the "Add Session" title; any other id opens
    /// the same dialog to modify that session. This method reloads nothing itself once the dialog
    /// closes.
    /// </summary>
    private async Task CreateModifySession(SessionId id)
    {
        await DialogService.OpenAsync<AddModifySessionDialog>(
            id == SessionId.Empty ? "Add Session" : "Modify Session",
            new Dictionary<string, object> { { "Id", id } },
            new DialogOptions() { Draggable = true, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true, Width = "80%"});
    }
    
    /// <summary>
    /// The menu is built per row from the user's roles. Activate appears only for an inactive row
    /// and needs ManageSession, Modify needs ManageSession, and Delete needs DeleteSession. The
    /// numeric Value of each item selects the branch in the handler below.
    /// </summary>
    private void RowRightClick(DataGridCellMouseEventArgs<SchoolSessionModel> obj)
    {
        var menu = new List<ContextMenuItem>();
        
        if (_roles.Contains(Roles.ManageSession) && !obj.Data.IsSessionActive)
            menu.Add(new ContextMenuItem { Text = "Activate", Value = 1, Icon = "power_off" });
                
        if (_roles.Contains(Roles.ManageSession))
            menu.Add(new ContextMenuItem() { Text = "Modify", Value = 2, Icon = "edit" });
                
        if (_roles.Contains(Roles.DeleteSession))
            menu.Add(new ContextMenuItem() { Text = "Delete", Value = 10, Icon = "delete_outline" });
        
        // The menu callback is synchronous, so the async handler is started without being awaited.
        ContextMenuService.Open(obj, menu, 
            args => CreateModifyRoleMenuClick(args).SafeFireAndForget());

        return;

        // Captures obj, so every branch acts on the row that was right-clicked.
        async Task CreateModifyRoleMenuClick(MenuItemEventArgs e)
        {
            switch (e.Value)
            {
                case 2:
                    await CreateModifySession(obj.Data.Id);
                    break;
                case 10:
                    // The session name is HTML-encoded before it is wrapped in bold markup, so the
                    // name is shown as text.
                    var deleteConfirm = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.SessionName)}</b> Session?"), "Delete Session", new ConfirmOptions()
                    {
                        Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true
                        , ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete"
                    });
                    
                    // A null result means the dialog was closed without pressing a button, and it
                    // counts as "No".
                    if(!deleteConfirm.HasValue || !deleteConfirm.Value )
                        break;
                    
                    // The server request is cancelled if it runs longer than two minutes.
                    var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                    var token = cancellationTokenSource.Token;

                    Functions.ShowLoader(true);

                    var qm = await HttpClient.HttpClientDelete<QueryMessage, SessionId>(obj.Data.Id, "Session", "Delete", ctl: token);

                    // A null reply is treated as a failed connection and shown as an info alert.
                    if (qm is null)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Info,
                            Variant = Variant.Filled,
                            Message = "Error connecting to server"
                        });
                        
                        Functions.ShowLoader(false);
                    }
                    else if (qm.StatusCode == QueryMessage.Status.Success)
                    {
                        // The local copy is removed only after the server confirms the delete.
                        await SessionDb.Delete(p => p.Id == obj.Data.Id);
                        
                        // Clears the selected session whichever one was deleted, so no page keeps
                        // pointing at a removed session.
                        SessionVariables.SessionId = SessionId.Empty;
                        // Pulls the server's sessions into the local store before the list is read
                        // again.
                        await Sync.SynchroniseSession();

                        _sessions =
                            (await SessionDb.Select(
                                p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.SessionName).ToList();

                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Success,
                            Variant = Variant.Filled,
                            Message = qm.Message
                        });
                    }
                    else
                    {
                        // The server answered without success, so its message is shown as a
                        // warning and local data is left unchanged.
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Warning,
                            Variant = Variant.Filled,
                            Message = qm.Message
                        });
                    }
                    
                    Functions.ShowLoader(false);
                    // The handler runs outside the normal event flow, so the grid is re-rendered
                    // explicitly.
                    await InvokeAsync(StateHasChanged);
                    break;
                
                // Follows the same steps as delete, but sends a GET and keeps both the local row
                // and the selected session.
                case 1:
                    var activate = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to Activate <b>{System.Net.WebUtility.HtmlEncode(obj.Data.SessionName)}</b> Session?"), "Activate Session", new ConfirmOptions()
                    {
                        Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true
                        , ShowClose = true, ShowTitle = true, CancelButtonText = "Cancel", OkButtonText = "Activate"
                    });
                    
                    if(!activate.HasValue || !activate.Value )
                        break;
                    
                    var cancellationTokenSource1 = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                    var token1 = cancellationTokenSource1.Token;

                    Functions.ShowLoader(true);

                    // The id is passed as a string in the query.
                    var qm1 = await HttpClient.HttpClientQueryGet<QueryMessage>($"{obj.Data.Id}", "Session", "Activate", ctl: token1);

                    if (qm1 is null)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Info,
                            Variant = Variant.Filled,
                            Message = "Error connecting to server"
                        });
                        
                        Functions.ShowLoader(false);
                    }
                    else if (qm1.StatusCode == QueryMessage.Status.Success)
                    {
                        // The local store receives the new active state only through this sync.
                        await Sync.SynchroniseSession();

                        _sessions =
                            (await SessionDb.Select(
                                p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.SessionName).ToList();

                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Success,
                            Variant = Variant.Filled,
                            Message = qm1.Message
                        });
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                        {
                            AllowClose = false,
                            AlertStyle = AlertStyle.Warning,
                            Variant = Variant.Filled,
                            Message = qm1.Message
                        });
                    }
                    
                    Functions.ShowLoader(false);
                    // Without this call the reloaded list and the hidden loader would not appear
                    // until the next render.
                    await InvokeAsync(StateHasChanged);
                    break;
            }
        }
    }
}
