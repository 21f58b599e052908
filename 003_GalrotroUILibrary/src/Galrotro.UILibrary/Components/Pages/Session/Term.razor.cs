/*
 * Lists the terms that belong to the current license, sorted by name, and lets a user holding the
 * session-setting role make an inactive term the current one from a row's context menu. The list
 * loads when the page starts and reloads whenever another page broadcasts a successful action
 * through the shared messenger. Activation asks for confirmation, needs an active session in the
 * local store, calls the server, then synchronises local terms and reloads the page. Errors and
 * results are shown by sending alert messages.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Radzen;
using UIApplicationLayer;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Session;

public partial class Term : IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);


    #region INJECTED DEPENDENCIES

    [Inject] private ContextMenuService ContextMenuService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IClientServerSynchronization Sync { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IHttpClientService HttpClient { get; set; } = null!;
    [Inject] private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; } = null!;

    #endregion

    #region PERMISSIONS

    /// <summary>
    /// Read once when the page starts, so role changes show only after the page is created again.
    /// </summary>
    private List<ApplicationRoles.Roles> _roles = [];

    #endregion

    private List<TermModel> _terms = [];
    protected override async Task OnInitializedAsync()
    {
        _roles = SessionVariables.Roles();
        _terms = (await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.TermName).ToList();
        // The messenger throws if the same recipient registers twice for one message type, so a
        // repeated start must not register again.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, w) =>
            {
                // Failed actions elsewhere leave the list as it is.
                if (!w.IsActionSuccessful) return;
                _terms = (await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.TermName)
                    .ToList();
                // The handler can run outside the renderer's context, so the redraw is routed
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            });
    }
    private void RowRightClick(DataGridCellMouseEventArgs<TermModel> obj)
    {
        List<ContextMenuItem> items = [];
        // With the wrong role or an already active term the menu opens with no items.
        if (_roles.Contains(ApplicationRoles.Roles.CanSetSession) && !obj.Data.IsActive)
            items.Add(new ContextMenuItem { Text = "Activate " + obj.Data.TermName, Value = 1, Icon = "power_off" });
        // The menu callback is synchronous, so the async handler runs unawaited and its exceptions
        // go to SafeFireAndForget.
        ContextMenuService.Open(obj, items, e => EventHandler(e).SafeFireAndForget());
        return;
            
        async Task EventHandler(MenuItemEventArgs e)
        {
            // Value 1 marks the only item this menu adds, the activate entry.
            var clicked = (int)e.Value == 1;
            if (clicked)
            {
                // The prompt carries markup, so the term name is HTML-encoded to be shown as text.
                if (await DialogService.Confirm(
                        GetRf.Rf("Do you wish to Set <b>" + System.Net.WebUtility.HtmlEncode(obj.Data.TermName) + "</b> as current Term?"),
                        "Activate Term", new ConfirmOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "Cancel", OkButtonText = "Activate" }) is not true) return;
                // Any active session in the local store will do; without one, nothing is sent to
                // the server.
                var ses = await SessionDb.SelectOne(p => p.IsSessionActive);
                if (ses == null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel
                    {
                        Message = "Kindly Create Session and Set it as Active before Setting Active Term",
                        AllowClose = true
                    });
                    return;
                }
                Functions.ShowLoader(true);
                // A slow server gets up to five minutes before the call is cancelled.
                var token = new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;
                var result = await HttpClient.HttpClientQueryGet<QueryMessage>($"{obj.Data.Id}", "Term", "Activate", token);
                // Null means no usable reply, and the loader must be hidden here because the
                // method returns early.
                if (result is null)
                {
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                    Functions.ShowLoader(false);
                    return;
                }
                if (result.StatusCode == QueryMessage.Status.Success)
                {
                    // Local terms are pulled from the server before the list is reread, so the new
                    // active flag shows.
                    await Sync.SynchroniseTerm();
                    _terms = (await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.TermName).ToList();
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = result.Message });
                    // Forces a full browser reload so other parts of the page pick up the new
                    // term.
                    NavManager.Refresh(true);
                }
                else WeakReferenceMessenger.Default.Send(new AlertDisplayModel { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = result.Message });
                Functions.ShowLoader(false);
                result = null;
            }
        }
    }
}
