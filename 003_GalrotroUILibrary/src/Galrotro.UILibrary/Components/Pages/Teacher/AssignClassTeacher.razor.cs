/*
 * Lets a user assign staff members as class teachers for the current session and term, and remove
 * those assignments, using locally stored data. Load reads staff, class teacher records, classes
 * and arms from the local stores and works out which classes and teachers are still free. The
 * header dropdowns chain together: picking a class runs ClassChanged, which fills and enables the
 * arm and teacher selectors, and Save runs AssignTeacher. Adding or removing a record changes the
 * local store first, starts a background sync, clears the selections and calls Load again so every
 * list reflects the change.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Teacher;

[Authorize]
[Route("/Teacher/AssignClassTeacher")]
public class AssignClassTeacher : ComponentBase
{
    [Inject] private IJSRuntime JsRuntime { get; set; }
    /// <summary>
    /// Used after each local insert or delete to push class teacher changes without waiting for the
    /// result.
    /// </summary>
    [Inject] private IClientServerSynchronise Sync { get; set; }
    /// <summary>
    /// Supplies the AdminId, LicenseId, SessionId and TermId values that every query in Load and
    /// every new record depend on.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject] private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; }
    [Inject] private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private IHttpClientService HttpClient { get; set; }


    /// <summary>
    /// Staff other than the admin; the grid's Teacher column and the remove confirmation look names
    /// up here.
    /// </summary>
    private List<StaffModel> _teachers = [];
    /// <summary>
    /// Teachers with no class teacher record in the current session and term; these are the only
    /// choices in the teacher dropdown.
    /// </summary>
    private List<StaffModel> _notAssignedTeacher = [];
    /// <summary>
    /// Classes for the current license sorted by ClassName; used for name lookups and for the
    /// HasArm checks.
    /// </summary>
    private List<SchoolClassesModel> _classes = [];
    /// <summary>
    /// Every arm for the license across all classes; ClassChanged and Load narrow it per class.
    /// </summary>
    private List<ClassArmsModel> _classArms = [];
    /// <summary>
    /// Class teacher records for the current session and term; this is the list the grid shows.
    /// </summary>
    private List<ClassTeacherModel> _classTeachers = [];

    private bool _isArmDisabled = true;
    /// <summary>
    /// Arms offered in the arm dropdown for the selected class, rebuilt by ClassChanged.
    /// </summary>
    private List<ClassArmsModel> _arms = [];

    private bool _isStaffSelectorDisabled = true;
    /// <summary>
    /// Classes that still have a free slot: an armless class with no class teacher, or a class with
    /// fewer assigned arms than arms. It is readonly, so Load clears and refills it rather than
    /// replacing it, keeping the same list instance bound to the class dropdown.
    /// </summary>
    private readonly List<SchoolClassesModel> _displayClasses = [];

    /// <summary>
    /// The three selections are bound two-way to the header dropdowns and set back to their Empty
    /// values after each save or removal.
    /// </summary>
    private ClassId _selectedClassId;
    private ClassArmId _selectedArmId;
    private UserId _selectedStaff;

    /// <summary>
    /// Flex wrapping for the header stack; OnAfterRenderAsync switches it on for smaller screens.
    /// </summary>
    private FlexWrap _wrap = FlexWrap.NoWrap;

    /// <summary>
    /// Renders a fieldset holding a paged, filterable, sortable grid of class teacher records,
    /// whose header holds the class, arm and teacher dropdowns plus a Save button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<RadzenFieldset>(0);
        __builder.AddComponentParameter(1, "class", "p-3");
        __builder.AddComponentParameter(2, "Text", "Assign Class Teacher");
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<RadzenDataGrid<ClassTeacherModel>>(4);
            __builder2.AddComponentParameter(5, "AllowFiltering", true);
            __builder2.AddComponentParameter(6, "AllowPaging", true);
            __builder2.AddComponentParameter(7, "PageSize", 5);
            __builder2.AddComponentParameter(8, "PageSizeOptions", CommonLibrary.Processor.Functions.PageSizeOptions);
            __builder2.AddComponentParameter(9, "ShowPagingSummary", true);
            __builder2.AddComponentParameter(10, "AllowSorting", true);
            __builder2.AddComponentParameter(11, "AllowColumnResize", true);
            __builder2.AddComponentParameter(12, "ColumnWidth", "200px");
            __builder2.AddComponentParameter(13, "Data", _classTeachers);
            __builder2.AddComponentParameter(14, "HeaderTemplate", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<RadzenStack>(15);
                __builder3.AddComponentParameter(16, "Orientation", Radzen.Orientation.Horizontal);
                __builder3.AddComponentParameter(17, "Wrap", _wrap);
                __builder3.AddAttribute(18, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<RadzenDropDown<ClassId>>(19);
                    __builder4.AddComponentParameter(20, "Data", _displayClasses);
                    __builder4.AddComponentParameter(21, "Name", "ClassSelector");
                    // ClassChanged reads _selectedClassId, so it depends on the ValueChanged
                    // callback below having stored the chosen class.
                    __builder4.AddComponentParameter(22, "Change", EventCallback.Factory.Create<object>(this, ClassChanged));
                    __builder4.AddComponentParameter(23, "TextProperty", "ClassName");
                    __builder4.AddComponentParameter(24, "Style", "width: 100%");
                    __builder4.AddComponentParameter(25, "ValueProperty", "Id");
                    __builder4.AddComponentParameter(26, "Placeholder", "Select Class");
                    __builder4.AddComponentParameter(27, "Value", _selectedClassId);
                    __builder4.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<ClassId>(this, __value => _selectedClassId = __value));
                    __builder4.AddComponentParameter(29, "ValueExpression", (Expression<Func<ClassId>>)(() => _selectedClassId));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(30, "\r\n            ");
                    __builder4.OpenComponent<RadzenDropDown<ClassArmId>>(31);
                    __builder4.AddComponentParameter(32, "Data", _arms);
                    __builder4.AddComponentParameter(33, "Name", "ArmSelector");
                    // Stays disabled until ClassChanged finds that the selected class has arms.
                    __builder4.AddComponentParameter(34, "Disabled", _isArmDisabled);
                    __builder4.AddComponentParameter(35, "Style", "width: 100%");
                    __builder4.AddComponentParameter(36, "TextProperty", "Name");
                    __builder4.AddComponentParameter(37, "ValueProperty", "Id");
                    __builder4.AddComponentParameter(38, "Placeholder", "Select Arm");
                    __builder4.AddComponentParameter(39, "Value", _selectedArmId);
                    __builder4.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<ClassArmId>(this, __value => _selectedArmId = __value));
                    __builder4.AddComponentParameter(41, "ValueExpression", (Expression<Func<ClassArmId>>)(() => _selectedArmId));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(42, "\r\n            ");
                    __builder4.OpenComponent<RadzenDropDown<UserId>>(43);
                    // No TextProperty is set for this dropdown, so the Template below renders each
                    // item's text through Fullname.
                    __builder4.AddComponentParameter(44, "Data", _notAssignedTeacher);
                    __builder4.AddComponentParameter(45, "Name", "StaffSelector");
                    __builder4.AddComponentParameter(46, "Style", "width: 100%");
                    __builder4.AddComponentParameter(47, "Disabled", _isStaffSelectorDisabled);
                    __builder4.AddComponentParameter(48, "ValueProperty", "Id");
                    __builder4.AddComponentParameter(49, "Placeholder", "Select Teacher");
                    __builder4.AddComponentParameter(50, "Value", _selectedStaff);
                    __builder4.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<UserId>(this, __value => _selectedStaff = __value));
                    __builder4.AddComponentParameter(52, "ValueExpression", (Expression<Func<UserId>>)(() => _selectedStaff));
                    __builder4.AddComponentParameter(53, "Template", new RenderFragment<object>((context) => (RenderFragment)((__builder5) =>
                    {
                        // Each item in the data is a StaffModel, so the cast gives access to
                        // Fullname.
                        var data = context as StaffModel;
                        __builder5.AddContent(54, data.Fullname());
                    })));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(55, "\r\n            ");
                    __builder4.OpenComponent<RadzenButton>(56);
                    __builder4.AddComponentParameter(57, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AssignTeacher));
                    __builder4.AddComponentParameter(58, "Text", "Save");
                    __builder4.AddComponentParameter(59, "Icon", "assignment_turned_in");
                    __builder4.AddComponentParameter(60, "ButtonStyle", Radzen.ButtonStyle.Primary);
                    __builder4.AddComponentParameter(61, "Style", "width: 100%");
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.AddComponentParameter(62, "Columns", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(63);
                __builder3.AddComponentParameter(64, "Title", "#");
                __builder3.AddComponentParameter(65, "Width", "50px");
                __builder3.AddComponentParameter(66, "Template", (RenderFragment<ClassTeacherModel>)((data) => (RenderFragment)((__builder4) =>
                {
                    // The row number is the record's position in _classTeachers plus one, so it
                    // follows the underlying list order rather than the page or sort shown.
                    __builder4.AddContent(67, _classTeachers.IndexOf(data) + 1);
                })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(68, "\r\n            ");
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(69);
                __builder3.AddComponentParameter(70, "Title", "Teacher");
                __builder3.AddComponentParameter(71, "Template", (RenderFragment<ClassTeacherModel>)((a) => (RenderFragment)((__builder4) =>
                {
                    // The cell is empty when no teacher in _teachers matches, for example a record
                    // held by the admin, who is left out of _teachers.
                    var teacherName = _teachers.FirstOrDefault(p => p.Id == a.TeacherId)?.Fullname();
                    __builder4.AddContent(72, teacherName);
                })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(73, "\r\n            ");
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(74);
                __builder3.AddComponentParameter(75, "Title", "Class");
                __builder3.AddComponentParameter(76, "Template", (RenderFragment<ClassTeacherModel>)((a) => (RenderFragment)((__builder4) =>
                {
                    var className = _classes.FirstOrDefault(p => p.Id == a.ClassId)?.ClassName;
                    __builder4.AddContent(77, className);
                })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(78, "\r\n            ");
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(79);
                __builder3.AddComponentParameter(80, "Title", "Arm");
                __builder3.AddComponentParameter(81, "Template", (RenderFragment<ClassTeacherModel>)((a) => (RenderFragment)((__builder4) =>
                {
                    // Classes without arms always show "No Arm". Otherwise the arm name is looked
                    // up in _classArms and left empty if no arm matches.
                    var armName = _classes.First(p => p.Id == a.ClassId).HasArm is not true ? "No Arm" : _classArms.FirstOrDefault(p => p.Id == a.ClassArmId)?.Name;
                    __builder4.AddContent(82, armName);
                })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(83, "\r\n            ");
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(84);
                __builder3.AddComponentParameter(85, "Title", "Last Sync");
                __builder3.AddComponentParameter(86, "Template", (RenderFragment<ClassTeacherModel>)((sync) => (RenderFragment)((__builder4) =>
                {
                    // A default LastModified means the record has not been synced; new records are
                    // created that way, so they show "No".
                    __builder4.AddContent(87, sync.LastModified != default ? $"{sync.LastModified.ToLocalTime():ddd dd MMM, yyyy tt}" : "No");
                })));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(88, "\r\n            ");
                __builder3.OpenComponent<RadzenDataGridColumn<ClassTeacherModel>>(89);
                __builder3.AddComponentParameter(90, "Title", "");
                __builder3.AddComponentParameter(91, "Template", (RenderFragment<ClassTeacherModel>)((a) => (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<RadzenButton>(92);
                    __builder4.AddComponentParameter(93, "Icon", "delete");
                    // Each row's button passes its own record Id to RemoveClassTeacher.
                    __builder4.AddComponentParameter(94, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (_) => await RemoveClassTeacher(a.Id)));
                    __builder4.AddComponentParameter(95, "ButtonStyle", Radzen.ButtonStyle.Danger);
                    __builder4.AddComponentParameter(96, "Variant", Radzen.Variant.Filled);
                    __builder4.AddComponentParameter(97, "Size", Radzen.ButtonSize.Small);
                    __builder4.CloseComponent();
                })));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The browser size is read through JS interop, which Blazor only allows once the component
        // has rendered, so this runs once after the first render. The new _wrap value appears the
        // next time the component renders.
        if (firstRender)
        {
            var browserType = await GetRf.GetBrowserSize(JsRuntime);
            _wrap = browserType is BrowserSizeEnum.Small or BrowserSizeEnum.Medium ? FlexWrap.Wrap : FlexWrap.NoWrap;
        }
    }

    protected override async Task OnInitializedAsync() =>
        await Load();

    /// <summary>
    /// Rebuilds every list from the local stores. Callers clear the selections before calling it,
    /// so the dropdowns never keep a class, arm or teacher that has just dropped out of them.
    /// </summary>
    private async Task Load()
    {
        _teachers = await StaffDb.Select(p => p.Id != SessionVariables.AdminId);

        _classTeachers = await ClassTeacherDb.Select(p => p.SessionId == SessionVariables.SessionId &&
                                 p.TermId == SessionVariables.TermId);

        // A teacher with a record for any class in this session and term counts as assigned, so
        // each teacher can hold at most one class here.
        _notAssignedTeacher = _teachers.Where(p => !_classTeachers.Exists(q => q.TeacherId == p.Id)).ToList();

        var classes = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        _classes = classes.OrderBy(p => p.ClassName).ToList();

        var allArms = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _classArms = allArms;

        // Each class is kept only if it still has a slot to fill, which stops Save from creating a
        // second teacher for a full class.
        _displayClasses.Clear();

        foreach (var c in _classes)
        {
            if (c.HasArm)
            {
                var classArms = _classArms.Where(p => p.ClassId == c.Id).ToList();

                // Counts the records whose arm belongs to this class. For example, a class with 3
                // arms and 2 assigned gives count 2, which is less than 3, so the class stays
                // listed; with all 3 assigned it is dropped.
                var count = _classTeachers.Count(p => classArms.Any(q => q.ClassId == c.Id && p.ClassArmId == q.Id));

                if (count < classArms.Count)
                    _displayClasses.Add(c);
            }
            else
            {
                // An armless class is full as soon as any record points at it.
                var isClassTeacherExists = _classTeachers.Exists(p => p.ClassId == c.Id);

                if (isClassTeacherExists is not true)
                    _displayClasses.Add(c);
            }
        }
    }

    private void ClassChanged()
    {
        // Clearing the class only resets the arm; the disabled flags and the arm list keep their
        // previous state.
        if (_selectedClassId == ClassId.Empty)
        {
            _selectedArmId = ClassArmId.Empty;
            return;
        }

        var hasArm = _classes.First(p => p.Id == _selectedClassId).HasArm;

        if (hasArm is not true)
        {
            _selectedArmId = ClassArmId.Empty;
            _isArmDisabled = true;

            // For an armless class the arm list holds a single entry whose Id is the empty arm id,
            // which matches _selectedArmId, so the disabled selector shows "Class has no Arms".
            _arms = [
                    new()
            {
                Id = ClassArmId.Empty,
                Name = "Class has no Arms"
            }
            ];

            _isStaffSelectorDisabled = false;
        }
        else
        {
            _isArmDisabled = false;
            _isStaffSelectorDisabled = false;

            // Offers only this class's arms that have no class teacher yet. Every arm here has the
            // same ClassId, so the order is by Name. The arm selection is reset because the
            // previous arm may belong to another class.
            _arms = _classArms.Where(p => p.ClassId == _selectedClassId && _classTeachers.Exists(q => q.ClassId == p.ClassId && q.ClassArmId == p.Id) is not true)
                .OrderBy(p => p.ClassId)
                .ThenBy(p => p.Name)
                .ToList();
            _selectedArmId = ClassArmId.Empty;
        }
    }

    private async Task AssignTeacher()
    {
        // A class and a teacher are always required. The arm check below applies only to classes
        // with arms.
        if (_selectedClassId == ClassId.Empty || _selectedStaff == UserId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Data",
                Message = "Class and Teacher must be selected",
                OkText = "Ok"
            }
            );
            return;
        }

        var hasArm = _classes.First(p => p.Id == _selectedClassId).HasArm;

        // For an armless class the record is saved with the empty arm id, which is how Load and
        // the Arm column treat it.
        if (hasArm && _selectedArmId == ClassArmId.Empty)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Data",
                Message = "Class Arm must be selected",
                OkText = "Ok"
            }
            );

            return;
        }

        var model = new ClassTeacherModel()
        {
            Id = ClassTeacherId.New(),
            LicenseId = SessionVariables.LicenseId,
            ClassArmId = _selectedArmId,
            ClassId = _selectedClassId,
            TeacherId = _selectedStaff,
            SessionId = SessionVariables.SessionId,
            TermId = SessionVariables.TermId,
            Posted = DateTime.UtcNow,
            LastModified = default
        };

        await ClassTeacherDb.Insert(model);

        // The local insert is already done; the sync runs in the background and its outcome is not
        // awaited here.
        Sync.SynchroniseClassTeacher().SafeFireAndForget();

        _selectedClassId = ClassId.Empty;
        _selectedArmId = ClassArmId.Empty;
        _selectedStaff = UserId.Empty;

        // Reloading removes the class or arm just filled and the assigned teacher from the
        // dropdowns.
        await Load();

        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            AllowClose = false,
            AlertStyle = AlertStyle.Success,
            Variant = Variant.Filled,
            Message = "Teacher Assigned to Class"
        });

        // The update is queued through InvokeAsync so the reloaded lists and the cleared
        // selections render.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes an assignment on the server first and changes the local store only when the reply
    /// allows it.
    /// </summary>
    private async Task RemoveClassTeacher(ClassTeacherId id)
    {
        // The record is read from the local store rather than the grid list, and the method stops
        // without a message if it is gone.
        var classTeacher = await ClassTeacherDb.SelectOne(p => p.Id == id);

        if (classTeacher is null)
            return;
        var staff = _teachers.FirstOrDefault(p => p.Id == classTeacher.TeacherId);

        // Stops without a message when the teacher is not in _teachers, for example a record held
        // by the admin.
        if (staff is null)
            return;

        var confirm = await DialogService.Confirm(Galrotro.UILibrary.Processors.GetRf.Rf("Do you wish to remove <b>" + staff.Fullname() + "</b> as Class Teacher?"),
            "Remove Class Teacher",
            new ConfirmOptions
            {
                Resizable = false,
                Draggable = false,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = true,
                ShowClose = true,
                ShowTitle = true,
                CancelButtonText = "No",
                OkButtonText = "Remove"
            });

        // A dismissed dialog (Esc, overlay click or close) does not give true, so it counts the
        // same as choosing No.
        if (confirm is not true)
            return;

        // The server call is given up after two minutes.
        var token = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;

        Functions.ShowLoader(true);

        var results = await HttpClient.HttpClientDelete<QueryMessage, ClassTeacherId>(id, "Teacher", "RemoveClassTeacher", token);

        // With no reply at all, only an info alert is shown and the local record stays.
        if (results == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled,
                Message = "Error connecting to server"
            });

            Functions.ShowLoader(false);
            return;
        }

        // NetworkIssue is handled the same as Success: the local record is deleted and the change
        // is left for the background sync.
        if (results.StatusCode is QueryMessage.Status.Success or QueryMessage.Status.NetworkIssue)
        {
            await ClassTeacherDb.Delete(p => p.Id == id);

            Sync.SynchroniseClassTeacher().SafeFireAndForget();

            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled,
                Message = results.Message
            });

            _selectedClassId = ClassId.Empty;
            _selectedArmId = ClassArmId.Empty;
            _selectedStaff = UserId.Empty;

            await Load();

            await InvokeAsync(StateHasChanged);
        }
        else
        {
            // Any other status leaves the local record in place and shows the server's message as
            // a warning.
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                AllowClose = false,
                AlertStyle = AlertStyle.Warning,
                Variant = Variant.Filled,
                Message = results.Message
            });
        }

        // The loader is hidden here after both the success and warning paths. The no-reply path
        // hides it itself before returning.
        Functions.ShowLoader(false);
    }
}
