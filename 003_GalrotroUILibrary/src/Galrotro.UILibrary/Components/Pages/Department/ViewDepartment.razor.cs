/*
 * Shows the departments of the session's license and lets the user add, modify or delete them. On
 * start it reads the departments from the local store, sorted by name, and registers with the
 * messenger so that any successful action reported elsewhere reloads that list. Right-clicking a
 * row opens a menu built from the user's roles. Modify reopens the add/modify dialog with the
 * row's id. Delete asks for confirmation, calls the server, resynchronises the local store and
 * reloads the list, with the loader and alerts driven by messenger messages.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Department
{
    [Authorize]
    [Route("/Department/ViewDepartment")]
    public partial class ViewDepartment : IDisposable
    {
        // A page left behind stops hearing the saves of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);


        [Inject] ILocalDataAccess<DepartmentModel> DepartmentDb { get; set; }
        [Inject] DialogService DialogService { get; set; }
        [Inject] IHttpClientService HttpClient { get; set; }
        [Inject] IClientServerSynchronise Sync { get; set; }
        [Inject] UserLocalData SessionVariables { get; set; }
        [Inject] ContextMenuService ContextMenuService { get; set; }
        private List<DepartmentModel> _allDepartments = [];
        private List<Roles> _roles = [];

        protected override async Task OnInitializedAsync()
        {
            _roles = SessionVariables.Roles();

            // The same license filter, arguments and name ordering are repeated in the message
            // handler and after a delete, so all three must change together.
            _allDepartments = (await DepartmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000)).OrderBy(p => p.DepartmentName).ToList();

            // Skips registering again if this instance is already registered, since the messenger
            // rejects a second registration of the same recipient and message type.
            if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            {
                // Only successful actions trigger a reload. The handler can run outside the
                // renderer's context, which is why the refresh below goes through InvokeAsync.
                WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
                {
                    if (w.IsActionSuccessful)
                    {
                        _allDepartments = (await DepartmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000)).OrderBy(p => p.DepartmentName).ToList();
                        await InvokeAsync(StateHasChanged);
                    }
                       

                });
            }
        }

        public async Task AddDepartment(DepartmentId id)
        {
            // An empty id opens the dialog as "Add Department". Any other id opens it as "Modify
            // Department", and the id reaches the dialog through its Id parameter. Clicking the
            // overlay does not close it.
            await DialogService.OpenAsync<AddModifyDepartmentDialog>(id == DepartmentId.Empty ? "Add Department" : "Modify Department",
                                             new Dictionary<string, object>() { { "Id", id } },
                                             new DialogOptions() 
                                             { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true });
        }

        private void RowRightClick(DataGridCellMouseEventArgs<DepartmentModel> obj)
        {
            // A user with neither role still gets a menu opened, but it has no items.
            List<ContextMenuItem> contextCollection = [];

            // The values 1 and 10 are the codes the callback below matches on to choose Modify or
            // Delete.
            if(_roles.Contains(Roles.UpdateDepartment))
                contextCollection.Add(new ContextMenuItem() { Text = "Modify", Value = 1, Icon = "edit" });

            if (_roles.Contains(Roles.DeleteDepartment))
                contextCollection.Add(new ContextMenuItem() { Text = "Delete", Value = 10, Icon = "delete_outline" });

            ContextMenuService.Open(obj, contextCollection, async e =>
            {
                if (e.Value.Equals(10))
                {
                    // The department name is HTML-encoded because the message carries bold markup,
                    // so characters in the name display as text rather than being read as markup.
                    var confirm = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(obj.Data.DepartmentName)}</b> Department?"), "Delete Department",
                        new ConfirmOptions() { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = true, ShowClose = true, ShowTitle = true, CancelButtonText = "No", OkButtonText = "Delete" });

                    // Confirm returns a nullable bool, so dismissing the dialog gives null and
                    // only an explicit Delete continues.
                    if (confirm == true)
                    {
                        using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                        CancellationToken cancellationToken = cancellationTokenSource.Token;

                        // The loader shown here is hidden after the result is handled, whether the
                        // call failed, was refused or succeeded.
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                        var result = await HttpClient.HttpClientDelete<QueryMessage, DepartmentId>
                            (obj.Data.Id, "Department", "Delete", cancellationToken);

                        // A null result is reported as a failure to reach the server.
                        if (result is null)
                        {
                            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                            { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                        }
                        else
                        {
                            if (result.StatusCode == QueryMessage.Status.Success)
                            {
                                // Resynchronising first updates the local store, so the reload
                                // below no longer returns the deleted department.
                                await Sync.SynchroniseDepartment();

                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                                { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = result.Message });

                                _allDepartments = (await DepartmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000)).OrderBy(p => p.DepartmentName).ToList();
                                StateHasChanged();

                            }
                            else
                            {
                                // On any status other than Success, the server's own message is
                                // shown as a warning and the list is left as it is.
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                                { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = result.Message });
                            }
                        }


                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                    }
                }
                else if (e.Value.Equals(1))
                {
                    // Modify reuses AddDepartment with the row's id, which opens the dialog in
                    // modify mode.
                    await AddDepartment(obj.Data.Id);
                }

            });

        }

    }
}
