/*
 * Shows the registration number formats that belong to the session's license and lets the user act
 * on them from a right-click menu on each grid row. Start-up loads the user's roles and reads both
 * lists from local storage, and it subscribes to success messages so that the lists reload when
 * another component reports a completed action. The menu offers items according to the user's
 * roles; choices open the create/modify dialog, flip the active flag on the server, or delete
 * after confirmation. After each server change, local storage is synchronised and the registration
 * list is reloaded and re-rendered. Loader and alert messages go out through the weak reference
 * messenger for other components to display.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.RegistrationNumber
{
    [Authorize]
    [Route("/School/RegistrationNumber")]
    public partial class RegistrationNumber : IDisposable
    {
        // A page left behind stops hearing the saves of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

        [Inject]
        private ILocalDataAccess<RegistrationNumberModel> RegDb { get; set; }
        [Inject]
        private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
        [Inject]
        private DialogService DialogService { get; set; }
        [Inject]
        private IHttpClientService HttpClient { get; set; }
        [Inject]
        private IClientServerSynchronization Sync { get; set; }
        [Inject]
        private UserLocalData SessionVariables { get; set; }
        [Inject]
        private ContextMenuService ContextMenuService { get; set; }

        /// <summary>
        /// Filled in OnInitializedAsync; RowRightClick dereferences it with ! and so relies on
        /// initialisation having run first.
        /// </summary>
        private List<Roles>? _roles;
        /// <summary>
        /// Both lists start empty so the markup can render before loading finishes, and they only
        /// ever hold rows whose LicenseId matches the session's.
        /// </summary>
        private List<SchoolClassesModel> _classes = new List<SchoolClassesModel>();
        private List<RegistrationNumberModel> _allRegs = new List<RegistrationNumberModel>();

        protected override async Task OnInitializedAsync()
        {
            // Roles are read once per page instance, so role changes made later in the session are
            // not seen until the page is initialised again.
            _roles = SessionVariables!.Roles();
            _classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            _allRegs = await RegDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
            // Register throws if this recipient is already registered for the same message type,
            // so the check keeps a repeated initialisation from failing.
            if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            {
                WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
                {
                    // A failed action leaves both lists as they were.
                    if (w.IsActionSuccessful)
                    {
                        _classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                        _allRegs = await RegDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                        // The handler can run outside the renderer's context, so the re-render is
                        // marshalled through InvokeAsync.
                        await InvokeAsync(StateHasChanged);
                    }
                });
            }
        }

        private async Task CreateModifyRegFormat(RegNumberId regId)
        {
            // An Empty id opens the dialog in create mode, and any other id opens it in modify
            // mode; the id reaches the dialog as its "Id" parameter. The returned result is not
            // read, so this page's lists change only through the messenger handler or the menu
            // actions.
            await DialogService.OpenAsync<CreateModifyRegNumberDialog>(
                regId == RegNumberId.Empty ? "Create Reg. Number Format" : "Modify Reg. Number Format",
                new Dictionary<string, object>() {
                { "Id",regId }
                },
                new DialogOptions()
                {
                    Resizable = false, Draggable = false, CloseDialogOnEsc = true,
                    CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true,
                    Width = "75%"
                });
        }

        /// <summary>
        /// The menu is rebuilt on every right-click. The item Values 2 (toggle), 1 (modify) and 10
        /// (delete) must match the switch cases below. For example, an active row seen by a user
        /// holding both roles offers Disable, Modify and Delete in that order.
        /// </summary>
        private void RowRightClick(DataGridCellMouseEventArgs<RegistrationNumberModel> obj)
        {
            List<ContextMenuItem> items = new List<ContextMenuItem>();

            if (_roles!.Contains(Roles.EditingRegNumberFormats))
                items.Add(new ContextMenuItem()
                {
                    Text = obj.Data.IsActive ? "Disable" : "Enable",
                    Icon = obj.Data.IsActive ? "power_off" : "power",
                    Value = 2
                });

            if (_roles!.Contains(Roles.EditingRegNumberFormats))
                items.Add(new ContextMenuItem() { Text = "Modify", Icon = "edit", Value = 1 });

            // Delete is shown but disabled while offline; the enable/disable item has no such
            // check.
            if (_roles!.Contains(Roles.DeleteRegNumberFormats))
                items.Add(new ContextMenuItem()
                {
                    Text = "Delete",
                    Icon = "delete",
                    Value = 10,
                    Disabled = !SessionVariables.IsInternetAvailable
                });

            // The selection callback is an async void lambda, so Open returns at once and the work
            // below runs on its own.
            ContextMenuService.Open(obj,items, 
                async void (e) =>
                {
                    // The menu is closed before any await so that it does not stay open behind the
                    // confirm dialog or the loader.
                    ContextMenuService.Close();
                    switch (e.Value)
                    {
                        case 10:
                            if (await DialogService.Confirm("Do you wish to delete this Registration Number Format?", "Delete Reg. Format",
                                                                new ConfirmOptions()
                                                                {
                                                                    Resizable = false,
                                                                    Draggable = false,
                                                                    CloseDialogOnEsc = true,
                                                                    CloseDialogOnOverlayClick = true,
                                                                    ShowClose = true,
                                                                    ShowTitle = true,
                                                                    CancelButtonText = "No",
                                                                    OkButtonText = "Delete"
                                                                }) == true)
                            {
                                // The delete request is given up after two minutes.
                                CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                                // The loader is shown before the request and hidden at the end of
                                // all three outcome branches below.
                                WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                                QueryMessage? message = await HttpClient.HttpClientDelete<QueryMessage, RegNumberId>(obj.Data.Id,
                                                                                                                        "School", "Delete",
                                                                                                                        cancellationToken);

                                // A null reply means no usable response came back, so it is
                                // reported as a connection error.
                                if (message is null)
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                                    {
                                        Message = "Error connecting to server",
                                        AlertStyle = AlertStyle.Info,
                                        Variant = Variant.Filled,
                                        AllowClose = false
                                    });
                                else if (message.StatusCode == QueryMessage.Status.Success)
                                {
                                    // Synchronising before the reload makes local storage drop the
                                    // deleted row; reloading first would still show it.
                                    await Sync.SynchroniseRegistrationNumber();
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                                    {
                                        Message = message.Message,
                                        AlertStyle = AlertStyle.Success,
                                        Variant = Variant.Filled,
                                        AllowClose = false
                                    });
                                    // Only the registration list is reloaded here; the class list
                                    // is left as it was.
                                    _allRegs = await RegDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                                    await InvokeAsync(StateHasChanged);
                                }
                                else
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                                    {
                                        Message = message.Message,
                                        AlertStyle = AlertStyle.Warning,
                                        Variant = Variant.Filled,
                                        AllowClose = false
                                    });

                                WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                                message = null;
                            }
                            break;
                        case 1:
                            await CreateModifyRegFormat(obj.Data.Id);
                            break;
                        case 2:
                            WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                            // The with expression sends a copy with IsActive flipped and leaves
                            // obj.Data unchanged, so the grid shows the old state until the reload
                            // below. For example, an active row sends IsActive = false.
                            QueryMessage? modified = await HttpClient.HttpClientQuery<QueryMessage>(obj.Data with { IsActive = !obj.Data.IsActive }, "School", "Modify",
                                                                                                     new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token);
                            if (modified?.StatusCode == QueryMessage.Status.Success)
                            {
                                await Sync.SynchroniseRegistrationNumber();
                                _allRegs = await RegDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                                await InvokeAsync(StateHasChanged);
                            }
                            // A single alert covers every outcome: success shows the server's
                            // message as Success, a failure status shows it as Warning, and a null
                            // reply shows "Error connecting to server" as Warning.
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                            {
                                Message = modified?.Message ?? "Error connecting to server",
                                AlertStyle = modified?.StatusCode == QueryMessage.Status.Success ? AlertStyle.Success : AlertStyle.Warning,
                                Variant = Variant.Filled,
                                AllowClose = false
                            });
                            // The loader is hidden whether or not the toggle succeeded.
                            WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                            break;
                    }
                });
        }
    }
}
