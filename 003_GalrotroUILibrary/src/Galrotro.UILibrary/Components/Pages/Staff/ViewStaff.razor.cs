/*
 * Lists the licence's staff, sorted by last name then first name, and opens AddModifyStaffDialog
 * to add or change a member. On initialisation it reads the user's roles, loads the staff and
 * subscribes to SuccessfulActionModel, so any successful save elsewhere reloads the list and
 * re-renders it. Dispose drops that subscription. The row menu offers Modify only to holders of
 * RegisterStaff.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.Pages.Staff
{
    /// <summary>The school's staff: add a member, or modify one from the row's context menu (AddModifyStaffDialog).</summary>
    [Authorize]
    [Route("/Staff/ViewStaff")]
    public partial class ViewStaff : IDisposable
    {
        // A page left behind stops hearing the saves of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

        [Inject] ILocalDataAccess<StaffModel> StaffDb { get; set; }
        [Inject] DialogService DialogService { get; set; }
        [Inject] UserLocalData SessionVariables { get; set; }
        [Inject] ContextMenuService ContextMenuService { get; set; }
        /// <summary>
        /// This list is replaced whole on each reload rather than patched.
        /// </summary>
        private List<StaffModel> _allStaff = [];
        /// <summary>
        /// Roles are read once at initialisation, so a later role change shows only when the page
        /// is built again.
        /// </summary>
        private List<Roles> _roles = [];

        protected override async Task OnInitializedAsync()
        {
            _roles = SessionVariables.Roles();

            _allStaff = await LoadStaff();

            // Registering the same recipient twice would throw, so a repeated initialisation skips
            // it.
            if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            {
                WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
                {
                    // Unsuccessful actions are ignored and leave the list as it is.
                    if (w.IsActionSuccessful)
                    {
                        _allStaff = await LoadStaff();
                        // The message handler may run off the renderer's context, so
                        // StateHasChanged goes through InvokeAsync.
                        await InvokeAsync(StateHasChanged);
                    }
                });
            }
        }

        /// <summary>
        /// At most the first 5000 rows are read, from offset 0. The name sort then runs in memory
        /// on just those rows.
        /// </summary>
        private async Task<List<StaffModel>> LoadStaff()
            => (await StaffDb.Select(p => p.LicenseId == SessionVariables.LicenseId, 0, 5000)).OrderBy(p => p.Lastname).ThenBy(p => p.Firstname).ToList();

        /// <summary>
        /// UserId.Empty opens the dialog in add mode. Any other id opens it titled Modify Staff and
        /// passes the id as the dialog's Id parameter.
        /// </summary>
        public async Task AddStaff(UserId id)
        {
            await DialogService.OpenAsync<AddModifyStaffDialog>(id == UserId.Empty ? "Add Staff" : "Modify Staff",
                                             new Dictionary<string, object>() { { "Id", id } },
                                             new DialogOptions()
                                             { Resizable = false, Draggable = false, CloseDialogOnEsc = true, CloseDialogOnOverlayClick = false, ShowClose = true, ShowTitle = true });
        }

        private void RowRightClick(DataGridCellMouseEventArgs<StaffModel> obj)
        {
            List<ContextMenuItem> contextCollection = [];

            // Without RegisterStaff the menu still opens, but with no items.
            if (_roles.Contains(Roles.RegisterStaff))
                contextCollection.Add(new ContextMenuItem() { Text = "Modify", Value = 1, Icon = "edit" });

            ContextMenuService.Open(obj, contextCollection, async e =>
            {
                // Value 1 is the Modify item added above.
                if (e.Value.Equals(1))
                    await AddStaff(obj.Data.Id);
            });
        }
    }
}
