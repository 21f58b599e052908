/*
 * Shows the user's school subjects in a pageable, sortable, filterable Radzen grid, and lets the
 * user add, modify or delete subjects according to the roles held in the session. On
 * initialization it loads roles, subjects and departments from local storage. It also subscribes
 * to SuccessfulActionModel messages, so that a save made in the subject dialog reloads both lists.
 * Adding and modifying share one dialog keyed by subject id, while deleting goes through a
 * confirmation, a server call, a local resynchronise and a reload.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Subject
{
    /// <summary>
    /// The messenger registration made in OnInitializedAsync keeps this instance as a recipient,
    /// which is why the page implements IDisposable.
    /// </summary>
    [Authorize]
    [Route("/Subject/SchoolSubjects")]
    public class SchoolSubjects : ComponentBase, IDisposable
    {
        // A page left behind stops hearing the saves of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

        /// <summary>
        /// These values are carried by the context menu items and matched as constants in the
        /// switch in RowRightClick, so the two values only need to differ.
        /// </summary>
        private const int ModifyOption = 1;
        private const int DeleteOption = 10;

        [Inject]
        private ILocalDataAccess<DepartmentModel> DeptDb { get; set; }

        [Inject]
        private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }

        [Inject]
        private DialogService DialogService { get; set; }

        [Inject]
        private IHttpClientService HttpClient { get; set; }

        [Inject]
        private IClientServerSynchronise Sync { get; set; }

        [Inject]
        private UserLocalData SessionVariables { get; set; }

        [Inject]
        private ContextMenuService ContextMenuService { get; set; }

        /// <summary>
        /// The grid binds to this list, and the row number column reads positions from it. Reloads
        /// assign a new list instead of changing this one.
        /// </summary>
        private List<SubjectModel> _allSubjects = [];
        private List<DepartmentModel> _allDept = [];
        /// <summary>
        /// The list starts empty, so the Add button and the menu items stay hidden until
        /// OnInitializedAsync fills it.
        /// </summary>
        private List<ApplicationRoles.Roles> _roles = new List<ApplicationRoles.Roles>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In a hand-built render tree each call needs a fixed number tied to its place in the
            // source, so the renderer can match frames between renders. The numbers run upward
            // through BuildContent and BuildColumns.
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddComponentParameter(1, "Text", "Subjects");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            // The Add button passes SubjectId.Empty, which AddSubject treats as a new subject.
            if (_roles.Contains(ApplicationRoles.Roles.AddSubject))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "col-lg-12 p-3");
                builder.OpenComponent<RadzenButton>(5);
                builder.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddSubject(SubjectId.Empty)));
                builder.AddComponentParameter(7, "Text", "Add Subject");
                builder.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Primary);
                builder.AddComponentParameter(9, "Icon", "add_circle");
                builder.AddComponentParameter(10, "ButtonType", ButtonType.Button);
                builder.CloseComponent();
                builder.AddMarkupContent(11, "<hr>");
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenDataGrid<SubjectModel>>(12);
            builder.AddComponentParameter(13, "PageSize", 10);
            builder.AddComponentParameter(14, "AllowPaging", true);
            builder.AddComponentParameter(15, "AllowSorting", true);
            builder.AddComponentParameter(16, "AllowFiltering", true);
            builder.AddComponentParameter(17, "PageSizeOptions", (IEnumerable<int>)new[] { 10, 20, 50 });
            builder.AddComponentParameter(18, "ColumnWidth", "200px");
            builder.AddComponentParameter(19, "AllowAlternatingRows", true);
            builder.AddComponentParameter(20, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<SubjectModel>>(this, RowRightClick));
            // The current list reference is passed here, so a newly assigned list reaches the grid
            // on the next render.
            builder.AddComponentParameter(21, "Data", (IEnumerable<SubjectModel>)_allSubjects);
            builder.AddComponentParameter(22, "Columns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<SubjectModel>>(23);
            builder.AddComponentParameter(24, "Title", "#");
            builder.AddComponentParameter(25, "Width", "80px");
            // The row number is the subject's position in the full name-sorted list plus one. It
            // ignores the grid's own sort and paging, so the first row of page two shows 11 only
            // while the default order holds.
            builder.AddComponentParameter(26, "Template", (RenderFragment<SubjectModel>)(data => content =>
            {
                content.AddContent(27, _allSubjects.IndexOf(data) + 1);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<SubjectModel>>(29);
            builder.AddComponentParameter(30, "Title", "Name");
            builder.AddComponentParameter(31, "Property", "SubjectName");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<SubjectModel>>(33);
            builder.AddComponentParameter(34, "Title", "Department");
            builder.AddComponentParameter(35, "Template", (RenderFragment<SubjectModel>)(sub => content =>
            {
                // If no department matches the subject's DepartmentId, FirstOrDefault yields null
                // and the cell stays empty.
                content.AddContent(36, _allDept.FirstOrDefault(p => p.Id == sub.DepartmentId)?.DepartmentName);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<SubjectModel>>(38);
            builder.AddComponentParameter(39, "Title", "Category");
            builder.AddComponentParameter(40, "Template", (RenderFragment<SubjectModel>)(sub => content =>
            {
                content.AddContent(41, sub.SubjectCategory.DisplayName());
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<SubjectModel>>(43);
            builder.AddComponentParameter(44, "Title", "Last Sync");
            builder.AddComponentParameter(45, "Template", (RenderFragment<SubjectModel>)(sync => content =>
            {
                // A default DateTimeOffset shows "No". Any other value is converted to local time
                // and shown as weekday, day, short month, year and AM/PM designator, with no hour.
                content.AddContent(46, sync.LastModified != default(DateTimeOffset)
                    ? $"{sync.LastModified.ToLocalTime():ddd dd MMM, yyyy tt}"
                    : "No");
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Roles are read before the first data render, so the correct controls appear once
            // initialization finishes.
            _roles = SessionVariables.Roles();

            // Records with an empty id are excluded, and sorting by name gives the order that the
            // row number column reflects.
            _allSubjects = (await SubjectDb.Select(p => p.Id != SubjectId.Empty)).OrderBy(p => p.SubjectName).ToList();

            _allDept = await DeptDb.Select(p => p.Id != DepartmentId.Empty);

            // WeakReferenceMessenger throws if the same recipient registers twice for one message
            // type, so registration happens only when none exists.
            if (!IMessengerExtensions.IsRegistered<SuccessfulActionModel>(WeakReferenceMessenger.Default, this))
            {
                WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
                {
                    // Failed actions leave the lists untouched. A success repeats the
                    // initialization queries, so the ordering stays the same.
                    if (w.IsActionSuccessful)
                    {
                        _allSubjects = (await SubjectDb.Select(p => p.Id != SubjectId.Empty)).OrderBy(p => p.SubjectName).ToList();
                        _allDept = await DeptDb.Select(p => p.Id != DepartmentId.Empty);
                        // The message arrives through another component's code path, so
                        // InvokeAsync runs the re-render on this component's renderer context.
                        await InvokeAsync(StateHasChanged);
                    }
                });
            }
        }

        /// <summary>
        /// SubjectId.Empty gives the "Add Subject" title and any other id gives "Modify Subject".
        /// The id reaches the dialog as its Id parameter. The dialog result is not read here; the
        /// reload comes through the messenger instead.
        /// </summary>
        private async Task AddSubject(SubjectId id)
        {
            var options = new DialogOptions()
            {
                Resizable = false,
                Draggable = false,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true
            };

            var parameters = new Dictionary<string, object>
            {
                { "Id", id },
            };

            await DialogService.OpenAsync<AddModifySubjectDialog>(id == SubjectId.Empty ? "Add Subject" : "Modify Subject", parameters, options);
        }

        /// <summary>
        /// The menu is built from the user's roles. With neither the Modify nor the Delete role, an
        /// empty item list is passed to Open.
        /// </summary>
        private void RowRightClick(DataGridCellMouseEventArgs<SubjectModel> obj)
        {
            var opt = new List<ContextMenuItem>();

            if (_roles.Contains(ApplicationRoles.Roles.ModifySubject))
            {
                opt.Add(new ContextMenuItem() { Text = "Modify", Value = ModifyOption, Icon = "edit" });
            }
            if (_roles.Contains(ApplicationRoles.Roles.DeleteSubject))
            {
                opt.Add(new ContextMenuItem() { Text = "Delete", Value = DeleteOption, Icon = "delete_outline" });
            }
            ContextMenuService.Open(obj, opt, async e =>
            {
                switch (e.Value)
                {
                    case ModifyOption:
                        // Modify reuses the add dialog, passing the clicked row's id.
                        await AddSubject(obj.Data.Id);
                        break;

                    case DeleteOption:
                        var confirm = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf($"Do you wish to delete <b>{obj.Data.SubjectName}</b> Subject?"), "Delete Subject", new ConfirmOptions()
                        {
                            Resizable = false,
                            Draggable = false,
                            CloseDialogOnEsc = true,
                            CloseDialogOnOverlayClick = true,
                            ShowClose = true,
                            ShowTitle = true,
                            CancelButtonText = "No",
                            OkButtonText = "Delete"
                        });

                        // Confirm yields null when the dialog is closed without choosing a button,
                        // and this counts as No.
                        if (confirm ?? false)
                        {
                            // The token cancels the delete request after two minutes.
                            var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                            // The loader shown here is hidden again at the end of this branch,
                            // whether the server succeeds, refuses or cannot be reached.
                            WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = true });
                            var query = await HttpClient.HttpClientDelete<QueryMessage, SubjectId>(obj.Data.Id, "Subject", "Delete", cts);
                            if (query != null)
                            {
                                if (query.StatusCode == QueryMessage.Status.Success)
                                {
                                    // The local store is resynchronised before it is read, so the
                                    // deleted subject no longer appears in the reload below.
                                    await Sync.SynchroniseSubject();
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = AlertStyle.Success, Variant = Variant.Filled, Message = query.Message });

                                    // This reload filters by the session's LicenseId rather than
                                    // by non-empty id, but it still sorts by name.
                                    var res = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                                    _allSubjects = res.OrderBy(p => p.SubjectName).ToList();

                                    var res1 = await DeptDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
                                    _allDept = res1;
                                    this.StateHasChanged();
                                }
                                else
                                {
                                    // The server's message is shown as a warning when the status
                                    // is anything other than Success.
                                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = query.Message });
                                }
                            }
                            else
                            {
                                // A null result from the HTTP service is reported as a connection
                                // failure.
                                WeakReferenceMessenger.Default.Send(new AlertDisplayModel() { AllowClose = false, AlertStyle = AlertStyle.Info, Variant = Variant.Filled, Message = "Error connecting to server" });
                            }

                            WeakReferenceMessenger.Default.Send(new ShowLoaderModel() { ShowLoader = false });
                        }
                        break;
                }
            });
        }
    }
}
