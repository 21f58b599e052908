/*
 * Shows the current license's class arms in a grid, lets users add or modify them through a
 * dialog, and lets them delete them from a right-click menu. OnInitializedAsync reads classes and
 * arms from local storage for SessionVariables.LicenseId. It sorts the arms by their class's
 * alphabetical position and then by arm name. It also subscribes to SuccessfulActionModel so that
 * any successful save reloads the arms. The row menu offers only the actions the user's roles
 * allow. Delete confirms first, then calls the server, and on success removes the local copy,
 * synchronises and reloads. The loader and the alerts are driven through the same messenger.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.ClassArm;

[Authorize]
[Route("/Classes/ViewClassArms")]
public partial class ViewClassArms : IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;

    [Inject]
    private ILocalDataAccess<ClassArmsModel> ArmsDb { get; set; } = default!;

    [Inject]
    private IHttpClientService HttpClient { get; set; } = default!;

    [Inject]
    private IClientServerSynchronise Sync { get; set; } = default!;

    [Inject]
    private UserLocalData SessionVariables { get; set; } = default!;

    [Inject]
    private ContextMenuService ContextMenuService { get; set; } = default!;

    private List<SchoolClassesModel> _allClasses = [];
    private List<ClassArmsModel> _allClassArms = [];
    private List<ApplicationRoles.Roles> _roles = [];
    /// <summary>
    /// Class ids sorted by class name; an arm's position in the grid comes from its class's index
    /// in this list.
    /// </summary>
    private List<ClassId> _classIds = [];

    protected override async Task OnInitializedAsync()
    {
        _roles = SessionVariables.Roles();

        // Only the first 5000 rows that match the license are read, and any beyond that are left
        // out.
        _allClasses = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, skip: 0, limit: 5000);

        _classIds = _allClasses
            .OrderBy(p => p.ClassName)
            .Select(p => p.Id)
            .ToList();

        _allClassArms = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId, skip: 0, limit: 5000);

        // Example: classes "JSS1" and "JSS2" get indexes 0 and 1, so every JSS1 arm comes first,
        // and arms A and B of JSS2 follow in name order. An arm whose class is not in the list
        // gets -1 and sorts before all of them.
        _allClassArms = [.. _allClassArms.OrderBy(p => _classIds.IndexOf(p.ClassId))
                           .ThenBy(p => p.Name)];

        // The check keeps a repeated initialization of the same instance from adding a second
        // handler.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
            {
                // A failed action leaves the grid as it is.
                if (!w.IsActionSuccessful) return;

                // Reloads from local storage with the same license filter, limit and ordering as
                // the first load.
                var armList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId, skip: 0, limit: 5000);
                _allClassArms = [.. armList.OrderBy(p => _classIds.IndexOf(p.ClassId))
                           .ThenBy(p => p.Name)];
                // The handler can run outside the renderer's context, so the re-render is routed
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            });
        }
    }

    public async Task AddClassArm(ClassArmId id)
    {
        // ClassArmId.Empty means a new arm, and any other id edits that arm; the dialog receives
        // the value as its "Id" parameter.
        var modify = id == ClassArmId.Empty ? "Add Class Arm" : "Modify Class Arm";
        Dictionary<string, object> param = [];
        param.Add("Id", id);
        // Unlike the delete confirmation, clicking the overlay does not close this dialog.
        DialogOptions options = new DialogOptions()
        {
            Resizable = false,
            Draggable = false,
            CloseDialogOnEsc = true,
            CloseDialogOnOverlayClick = false,
            ShowClose = true,
            ShowTitle = true
        };
        await DialogService.OpenAsync<AddModifyClassArmDialog>(modify, param, options);
    }

    private void RowRightClick(DataGridCellMouseEventArgs<ClassArmsModel> obj)
    {
        // Menu values 1 (Modify) and 10 (Delete) are matched in the switch below; a user with
        // neither role gets an empty menu.
        List<ContextMenuItem> contextMenuItems = [];

        if (_roles.Contains(ApplicationRoles.Roles.CLASS_ARM_UPDATE))
            contextMenuItems.Add(new ContextMenuItem() { Text = "Modify", Value = 1, Icon = "edit" });

        if (_roles.Contains(ApplicationRoles.Roles.CLASS_ARM_DELETE))
            contextMenuItems.Add(new ContextMenuItem() { Text = "Delete", Value = 10, Icon = "delete_outline" });

        ContextMenuService.Open(obj, contextMenuItems, async (e) =>
        {
            switch (e.Value)
            {
                case 10:
                    var confirmed = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf("Do you wish to delete <b>" + obj.Data.Name + "</b> Arm?"),
                        "Delete Class Arm", new ConfirmOptions()
                        {
                            Resizable = false,
                            Draggable = false,
                            CloseDialogOnEsc = true,
                            CloseDialogOnOverlayClick = true,
                            ShowClose = true,
                            ShowTitle = true,
                            CancelButtonText = "No",
                            OkButtonText = "Delete",
                        });

                    // Confirm returns a nullable bool, so closing the dialog without choosing
                    // deletes nothing.
                    if (confirmed == true)
                    {
                        // The delete request is cancelled if it runs longer than two minutes.
                        var msg = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                        // The loader is hidden again after each of the three outcomes below.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                        QueryMessage? results = await HttpClient.HttpClientDelete<QueryMessage, ClassArmId>(obj.Data.Id, "Class", "DeleteArm", msg);
                        // A null reply is treated as a failed connection, and local data is not
                        // touched.
                        if (results is null)
                        {
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                            {
                                AllowClose = false,
                                AlertStyle = AlertStyle.Info,
                                Variant = Variant.Filled,
                                Message = "Error connecting to server"
                            });
                        }
                        else if (results.StatusCode == QueryMessage.Status.Success)
                        {
                            // The local row is removed only after the server reports success, and
                            // then the arms are synchronised with the server.
                            await ArmsDb.Delete(p => p.Id == obj.Data.Id);

                            await Sync.SynchroniseClassArm();
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                            {
                                AllowClose = false,
                                AlertStyle = AlertStyle.Success,
                                Variant = Variant.Filled,
                                Message = results.Message
                            });

                            // Reloads the arms so that the deleted row leaves the grid, keeping
                            // the usual ordering.
                            var armList = await ArmsDb.Select(p => p.LicenseId == SessionVariables.LicenseId, skip: 0, limit: 5000);
                            _allClassArms = [.. armList.OrderBy(p => _classIds.IndexOf(p.ClassId))
                             .ThenBy(p => p.Name)];
                            StateHasChanged();
                        }
                        else
                        {
                            // Any other status shows the server's message as a warning and keeps
                            // the local arm.
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                            {
                                AllowClose = false,
                                AlertStyle = AlertStyle.Warning,
                                Variant = Variant.Filled,
                                Message = results.Message
                            });
                        }

                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                        results = null!;
                    }

                    break;
                            case 1:
                    await AddClassArm(obj.Data.Id);
                    break;
                default:
                    break;
            }
        });
    }
}
