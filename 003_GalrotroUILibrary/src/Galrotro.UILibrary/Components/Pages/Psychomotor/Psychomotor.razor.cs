/*
 * Shows a teacher's class as a grid of saved affective and psychomotor records, read from the
 * local store, and lets users add, modify or delete them. OnInitializedAsync fixes the class and
 * arm from the teacher's assignment. LoadExpression turns that selection into a filter over
 * student ids, and LoadAffectivePsychomotor runs the filter and fills the grid's lists. Class, arm
 * and page-size changes rerun that same pair, and so does any successful-action message. Deletes
 * go to the server first and then to the local store. Sync runs are started without being awaited,
 * so the page always renders from local data.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Psychomotor;


[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/Teacher/Psychomotor")]
public class Psychomotor : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Lookup list used only to turn each rating row's AffectivePsychId into a display name; it
    /// holds the types for the session's license.
    /// </summary>
    private List<AffectiveTypesModel> _affectiveTypes = [];
    /// <summary>
    /// Holds only the students referenced by the current grid rows, with their name fields, for the
    /// Student column and the delete prompt.
    /// </summary>
    private List<StudentDetailsModel> _allStudents = [];
    private List<SchoolClassesModel> _allClasses = [];
    private List<StaffModel> _staffs = [];
    /// <summary>
    /// Grid data: the selected class arm's records that have a class-teacher comment, rebuilt by
    /// each LoadAffectivePsychomotor call.
    /// </summary>
    private List<AffectivePsychMotorModel> _classAffectiveLists = [];
    private List<AffectivePsychId> _affectiveStudentIdLists = [];

    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private ContextMenuService ContextMenuService { get; set; } = default!;
    [Inject] private IHttpClientService HttpClient { get; set; } = default!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = default!;
    [Inject] private UserLocalData SessionVariables { get; set; } = default!;
    [Inject] private ILocalDataAccess<AffectiveTypesModel> AffectiveTypesDb { get; set; } = default!;
    [Inject] private ILocalDataAccess<AffectivePsychMotorModel> AffectivePsychDb { get; set; } = default!;
    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = default!;
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = default!;
    [Inject] private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; } = default!;
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;

    private RadzenDataGrid<AffectivePsychMotorModel> _affectiveGrid = default!;
    /// <summary>
    /// Stays null until LoadExpression runs; LoadAffectivePsychomotor does nothing while it is
    /// null.
    /// </summary>
    private Expression<Func<AffectivePsychMotorModel, bool>> _expression = default!;

    private ClassId _selectedClassId;
    private ClassArmId _selectedClassArmId;
    /// <summary>
    /// True only for users with the teacher role and without the admin role; it hides the class
    /// pickers and is the only way to get the row context menu.
    /// </summary>
    private bool _isClassTeacher = false;
    private const int _pageSize = 5;
    /// <summary>
    /// Number of students in the teacher's class arm who have no record yet; while it is zero or
    /// less the Post button is disabled, and it is only computed during initialisation.
    /// </summary>
    private long _classStudentCount = 0;
    /// <summary>
    /// Renders the page title, then a fieldset holding an optional Post button and the main grid.
    /// Each grid row expands into a nested grid of its individual ratings.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, "Psychomotor");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n\r\n\r\n");
        __builder.OpenComponent<RadzenFieldset>(4);
        __builder.AddComponentParameter(5, "Text", "Affective Psychomotor");
        __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // Only users who can add psychomotor records get the Post button; passing
            // AffectivePsychId.Empty opens the dialog for a new record.
            if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.Add_Psychomotor))
            {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "col-lg-6 p-3");
                __builder2.OpenComponent<RadzenButton>(9);
                __builder2.AddComponentParameter(10, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (_ =>
                {
                    return
                    PostPsych
                    (AffectivePsychId.Empty);
                }
                )));
                __builder2.AddComponentParameter(11, "Text", "Post Psychomotor");
                __builder2.AddComponentParameter(12, "ButtonStyle", ButtonStyle.Primary);
                __builder2.AddComponentParameter(13, "Icon", "add_circle");
                __builder2.AddComponentParameter(14, "ButtonType", ButtonType.Button);
                __builder2.AddComponentParameter(15, "Disabled", (_classStudentCount <= 0));
                __builder2.AddComponentParameter(16, "Shade", Shade.Default);
                __builder2.AddComponentParameter(17, "Variant", Variant.Filled);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\r\n        <hr class=\"mb-3\">");
            }

            __builder2.OpenComponent<RadzenDataGrid<AffectivePsychMotorModel>>(19);
            __builder2.AddComponentParameter(20, "AllowFiltering", true);
            __builder2.AddComponentParameter(21, "FilterPopupRenderMode", PopupRenderMode.Initial);
            __builder2.AddComponentParameter(22, "AllowPaging", true);
            __builder2.AddComponentParameter(23, "ShowPagingSummary", true);
            // The nested rating grids reuse the same page size as this grid.
            __builder2.AddComponentParameter(24, "PageSize", _pageSize);
            __builder2.AddComponentParameter(25, "PageSizeOptions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Int32>>(Functions.PageSizeOptions));
            // Changing the page size reloads the data from the local store; the new size itself is
            // not stored here.
            __builder2.AddComponentParameter(26, "PageSizeChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, PageSizeChanged));
            __builder2.AddComponentParameter(27, "ColumnWidth", "200px");
            __builder2.AddComponentParameter(28, "AllowSorting", true);
            __builder2.AddComponentParameter(29, "Data", (IEnumerable<AffectivePsychMotorModel>)_classAffectiveLists);
            __builder2.AddComponentParameter(30, "AllowAlternatingRows", true);
            // A right-click on any cell routes to RowRightClick, which shows nothing unless the
            // user is a class teacher.
            __builder2.AddComponentParameter(31, "CellContextMenu", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Radzen.DataGridCellMouseEventArgs<AffectivePsychMotorModel>>(this, RowRightClick));
            __builder2.AddComponentParameter(32, "ShowEmptyMessage", true);
            __builder2.AddComponentParameter(33, "AllowColumnPicking", true);
            __builder2.AddComponentParameter(34, "AllowPickAllColumns", true);
            __builder2.AddComponentParameter(35, "EmptyText", @"No records to display.");
            __builder2.AddAttribute(36, "EmptyTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {

                __builder3.AddMarkupContent(37, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>");
            }
            ));
            __builder2.AddAttribute(38, "HeaderTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<Galrotro.UILibrary.Components.AAAComponent.DatagridHeaderComponent>(39);
                // Class teachers work on a fixed class taken from their assignment, so the class
                // and arm pickers are hidden for them and shown to everyone else.
                __builder3.AddComponentParameter(40, "ShowClass", !_isClassTeacher);
                __builder3.AddComponentParameter(41, "ShowClassArm", !_isClassTeacher);
                __builder3.AddComponentParameter(42, "ShowPdfExport", false);
                __builder3.AddComponentParameter(43, "ShowExcelExport", false);
                __builder3.AddComponentParameter(44, "ExportChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<UIApplicationLayer.Models.ExportTypeEnum>(this, Export));
                __builder3.AddComponentParameter(45, "Class", _selectedClassId);
                __builder3.AddComponentParameter(46, "SelectedArm", _selectedClassArmId);
                __builder3.AddComponentParameter(47, "ClassChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<CommonLibrary.Processor.ClassId>(this, SelectedClassChanged));
                __builder3.AddComponentParameter(48, "SelectedArmChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<CommonLibrary.Processor.ClassArmId>(this, ClassArmChanged));
                __builder3.AddComponentParameter(49, "IsClassTeacher", _isClassTeacher);
                __builder3.AddComponentParameter(50, "ViewAllStudent", !_isClassTeacher);
                __builder3.AddComponentParameter(51, "SelectAllClass", true);
                __builder3.CloseComponent();
            }
            ));
            __builder2.AddAttribute(52, "Template", (Microsoft.AspNetCore.Components.RenderFragment<CommonLibrary.Models.AffectivePsychMotorModel>)((affective) => (__builder3) =>
            {
                __builder3.OpenComponent<RadzenDataGrid<AffectivePsychModel>>(53);
                __builder3.AddComponentParameter(54, "AllowFiltering", true);
                __builder3.AddComponentParameter(55, "PageSize", _pageSize);
                __builder3.AddComponentParameter(56, "PageSizeOptions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Int32>>(Functions.PageSizeOptions));
                __builder3.AddComponentParameter(57, "ColumnWidth", "100px");
                __builder3.AddComponentParameter(58, "AllowSorting", true);
                __builder3.AddComponentParameter(59, "Data", (IEnumerable<AffectivePsychModel>)affective.AffectivePsych);
                __builder3.AddComponentParameter(60, "ShowPagingSummary", true);
                __builder3.AddComponentParameter(61, "Columns", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychModel>>(62);
                    __builder4.AddComponentParameter(63, "Title", "#");
                    __builder4.AddComponentParameter(64, "Width", "50px");
                    __builder4.AddAttribute(65, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychModel>)((data) => (__builder5) =>
                    {
                        // Numbers each rating by its 1-based position in the record's own list,
                        // lowercased. For example, the third rating passes 3 to ToRomanNumeral.
                        __builder5.AddContent(66, Functions.ToRomanNumeral(affective.AffectivePsych.IndexOf(data) + 1, false).ToLowerInvariant());

                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(67, "\r\n                    ");
                    __builder4.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychModel>>(68);
                    __builder4.AddComponentParameter(69, "Title", "Affective | Psychomotor");
                    __builder4.AddAttribute(70, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychModel>)((item) => (__builder5) =>
                    {
                        // Looks the rating type up by id; if no type in the list matches, the cell
                        // renders empty and does not throw.
                        __builder5.AddContent(71, _affectiveTypes.FirstOrDefault(p => p.Id == item.AffectivePsychId)?.Name);

                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(72, "\r\n                    ");
                    __builder4.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychModel>>(73);
                    __builder4.AddComponentParameter(74, "Title", "Rating");
                    __builder4.AddAttribute(75, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychModel>)((item) => (__builder5) =>
                    {
                        // Both rating columns format the same Rating value, one as a short name
                        // and one as a description.
                        __builder5.AddContent(76, item.Rating.ShortName());

                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(77, "\r\n                    ");
                    __builder4.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychModel>>(78);
                    __builder4.AddComponentParameter(79, "Title", "Rating Description");
                    __builder4.AddAttribute(80, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychModel>)((item) => (__builder5) =>
                    {
                        __builder5.AddContent(81, item.Rating.Description());

                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.AddAttribute(82, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(83);
                __builder3.AddComponentParameter(84, "Title", "#");
                __builder3.AddAttribute(85, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((data) => (__builder4) =>
                {
                    // Position comes from the order of the full list, not from the page or the
                    // sort. The first record shows 1 on every page, and an id that cannot be found
                    // would show 0.
                    __builder4.AddContent(86, _classAffectiveLists.FindIndex(p => p.Id == data.Id) + 1);

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(87, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(88);
                __builder3.AddComponentParameter(89, "Title", "Passports");
                __builder3.AddComponentParameter(90, "Width", "100px");
                __builder3.AddComponentParameter(91, "Filterable", false);
                __builder3.AddComponentParameter(92, "Sortable", false);
                __builder3.AddComponentParameter(93, "Groupable", false);
                __builder3.AddComponentParameter(94, "Reorderable", false);
                __builder3.AddAttribute(95, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((s) => (__builder4) =>
                {
                    __builder4.OpenComponent<Galrotro.UILibrary.Components.MiniComponent.StudentPassport>(96);
                    __builder4.AddComponentParameter(97, "UseLocalPassport", true);
                    // The passport is looked up by student id, and UseLocalPassport makes it load
                    // from the local copy.
                    __builder4.AddComponentParameter(98, "StudentId", s.StudentId);
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(99, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(100);
                __builder3.AddComponentParameter(101, "Title", "Student");
                __builder3.AddAttribute(102, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((student) => (__builder4) =>
                {
                    // A student missing from _allStudents, or one whose record has not loaded yet,
                    // renders as an empty cell.
                    __builder4.AddContent(103, _allStudents.FirstOrDefault(p => p.Id == student.StudentId)?.Fullname());

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(104, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(105);
                __builder3.AddComponentParameter(106, "Title", "Class");
                __builder3.AddAttribute(107, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((item) => (__builder4) =>
                {
                    __builder4.AddContent(108, _allClasses.FirstOrDefault(p => p.Id == item.ClassId)?.ClassName);

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(109, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(110);
                __builder3.AddComponentParameter(111, "Title", "Class Teacher Remark");
                __builder3.AddAttribute(112, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((item) => (__builder4) =>
                {
                    __builder4.AddContent(113, item.ClassTeacherComment);

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(114, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(115);
                __builder3.AddComponentParameter(116, "Title", "Principal Remarks");
                __builder3.AddAttribute(117, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((item) => (__builder4) =>
                {
                    __builder4.AddContent(118, item.PrincipalComment);

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(119, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(120);
                __builder3.AddComponentParameter(121, "Title", "Posted");
                __builder3.AddAttribute(122, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((item) => (__builder4) =>
                {
                    // Shows the weekday abbreviation, the two-digit day, the month abbreviation, a
                    // comma and the four-digit year.
                    __builder4.AddContent(123, item.Posted.ToString("ddd dd MMM, yyyy"));

                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(124, "\r\n            ");
                __builder3.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<AffectivePsychMotorModel>>(125);
                __builder3.AddComponentParameter(126, "Title", "Posted By");
                __builder3.AddAttribute(127, "Template", (Microsoft.AspNetCore.Components.RenderFragment<AffectivePsychMotorModel>)((item) => (__builder4) =>
                {
                    __builder4.AddContent(128, _staffs.FirstOrDefault(p => p.Id == item.PostedBy)?.Fullname());

                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // Keeps a handle on the rendered grid instance; it is reassigned on each render that
            // creates or keeps the grid.
            __builder2.AddComponentReferenceCapture(129, (__value) => { _affectiveGrid = (Radzen.Blazor.RadzenDataGrid<CommonLibrary.Models.AffectivePsychMotorModel>)__value; });
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Builds the record filter for the currently selected class and arm. It must run again after
    /// either selection changes, because the filter captures the student list fetched at that
    /// moment.
    /// </summary>
    async Task LoadExpression()
    {
        // Only the Id selector is passed as the include list, since the filter needs nothing but
        // student ids.
        var studentIncludes = Functions.GetIncludes(new Expression<Func<StudentDetailsModel, object>>[]
        {
            p => p.Id
        });

        var classStudents = await StudentDb.Include(p => p.ClassArmId == _selectedClassArmId && p.CurrentClassId == _selectedClassId, studentIncludes);
        // A record matches when its StudentId is one of the fetched ids. If the selection matches
        // no student, the list is empty and the filter matches no record, so the grid shows the
        // empty message.
        _expression = p => classStudents.Select(a => a.Id).Any(q => q == p.StudentId);
    }

    /// <summary>
    /// Runs the stored filter against the local record store and then loads the students those
    /// records refer to. Callers await it and then call StateHasChanged themselves.
    /// </summary>
    async Task LoadAffectivePsychomotor()
    {
        if (_expression is not null)
        {
            // Records with a null, empty or whitespace class-teacher comment are dropped after the
            // query, so they never reach the grid or the row numbering.
            _classAffectiveLists = (await AffectivePsychDb.Select(_expression)).Where(p => !string.IsNullOrWhiteSpace(p.ClassTeacherComment)).ToList();

            var includes = Functions.GetIncludes(new Expression<Func<StudentDetailsModel, object>>[]
            {
                p=>p.Id,
                p=>p.Surname,
                p=>p.Firstname,
                p=>p.Othernames
            });

            // Runs after the list is rebuilt because the predicate reads _classAffectiveLists;
            // only the id and the three name parts are requested, which is what the Student column
            // and the delete prompt use.
            _allStudents = await StudentDb.Include(p => _classAffectiveLists.Select(a => a.StudentId).Any(q => q == p.Id), includes);
        }
    }

    /// <summary>
    /// Sets up messaging and the class selection, loads the lookups and grid data, starts a
    /// background sync, and then counts the students in the class arm who have no record yet.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Guards against adding a second handler for the same page instance if initialisation runs
        // again.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (r, w) =>
            {
                // Messages that report failure are ignored. A success reloads the grid and
                // re-renders through InvokeAsync, because the handler may run outside the
                // component's render context.
                if (w.IsActionSuccessful)
                {
                    await LoadAffectivePsychomotor();
                    await InvokeAsync(StateHasChanged);

                }
            });
        }

        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.Teacher_Student_Affective_Psychomotor))
        {
            // The class and arm come from the first class-teacher assignment found for the user.
            // If none exists, both keep their default values and the filter matches that default
            // selection.
            _isClassTeacher = true;

            var teacherAssignment = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);

            if (teacherAssignment != null)
            {
                _selectedClassId = teacherAssignment.ClassId;
                _selectedClassArmId = teacherAssignment.ClassArmId;
            }
        }

        // The admin role wins over the teacher role. A user with both roles gets the pickers and
        // no context menu, but keeps any class taken from a teacher assignment as the starting
        // selection.
        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.Admin_Student_Affective_Psychomotor))
            _isClassTeacher = false;

        // Must run before LoadAffectivePsychomotor, which skips loading while the filter is still
        // null.
        await this.LoadExpression();

        // These three lookups are filtered by license and feed the name columns; they are loaded
        // once per page instance.
        _affectiveTypes = await AffectiveTypesDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _allClasses = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _staffs = await StaffDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        await LoadAffectivePsychomotor();

        // Sync runs in the background and its outcome is not awaited here, so the first render
        // uses whatever is already stored locally.
        Sync.SynchronisePsychomotor().SafeFireAndForget();

        var classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);

        // The count runs only when a class is selected and the user has a class-teacher
        // assignment; otherwise it stays 0 and the Post button stays disabled.
        if (_selectedClassId != ClassId.Empty && classTeacher != null)
        {

            // Counts students in the selected class and the assignment's arm whose id is not among
            // the loaded records. For example, 30 students with 28 records gives 2 and enables
            // Post.
            _classStudentCount = await StudentDb.SearchCount(p =>
                p.CurrentClassId == _selectedClassId && p.ClassArmId == classTeacher.ClassArmId && _classAffectiveLists.Select(q => q.StudentId).All(a => a != p.Id));

            _classStudentCount = await StudentDb.SearchCount(p =>
                p.CurrentClassId == _selectedClassId && p.ClassArmId == classTeacher.ClassArmId && _classAffectiveLists.Select(q => q.StudentId).All(a => a != p.Id));
        }
    }


    /// <summary>
    /// Opens a context menu on a grid cell with Modify and Delete entries, as the user's roles
    /// allow. The chosen entry is handled by the local function below.
    /// </summary>
    void RowRightClick(DataGridCellMouseEventArgs<AffectivePsychMotorModel> obj)
    {
        if (!_isClassTeacher)
            return;


        // If the user has neither role the list stays empty, but the menu is still opened.
        List<ContextMenuItem> menus = [];

        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.Add_Psychomotor))
            menus.Add(new() { Text = "Modify", Value = 1, Icon = "edit" });

        // Delete needs the server, so the entry is shown disabled while the session reports no
        // internet connection.
        if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.Delete_Psychomotor))
            menus.Add(new() { Text = "Delete", Value = 2, Icon = "delete", Disabled = !SessionVariables.IsInternetAvailable });

        // The click handler is started with SafeFireAndForget, so the menu callback returns at
        // once and the handler runs on its own.
        this.ContextMenuService.Open(obj, menus, args => MenuItemClicked(args).SafeFireAndForget());

        // The menu values 1 and 2 set above select the case here; any other value does nothing.
        async Task MenuItemClicked(MenuItemEventArgs e)
        {
            ContextMenuService.Close();

            switch (e.Value)
            {
                case 1:
                    // Modify reuses the add dialog, passing the clicked record's id instead of the
                    // empty id.
                    await PostPsych(obj.Data.Id);
                    break;

                case 2:
                    {
                        // The name is encoded before being placed in the confirmation markup, so
                        // characters in a student's name are shown as text.
                        var studentName = _allStudents.FirstOrDefault(p => p.Id == obj.Data.StudentId)?.Fullname();

                        var confirmAction = await DialogService.Confirm(GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(studentName)}</b> Psychomotor?"),
                            "Delete Psychomotor",
                            new ConfirmOptions()
                            {
                                CancelButtonText = @"No",
                                OkButtonText = "Delete",
                                Resizable = false,
                                Draggable = false,
                                CloseDialogOnEsc = true,
                                CloseDialogOnOverlayClick = true,
                                ShowClose = true,
                                ShowTitle = true
                            });

                        // Confirm can return null when the dialog is dismissed by Esc, the overlay
                        // or the close button; only an explicit true goes on to delete.
                        if (confirmAction == true)
                        {
                            // The server call is cancelled if it takes more than two minutes.
                            CancellationToken token = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                            Functions.ShowLoader(true);

                            var response = await this.HttpClient.HttpClientDelete<QueryMessage, AffectivePsychId>(obj.Data.Id, "AffectivePsychomotor", "DeleteStudentPsychomotor", token);

                            if (response != null)
                            {
                                // Servering_LocalData is handled the same as Success, so the local
                                // copy is removed in both cases.
                                if (response.StatusCode == QueryMessage.Status.Success || response.StatusCode == QueryMessage.Status.Servering_LocalData)
                                {

                                    // The local record is deleted only after the server accepts
                                    // the request, so a rejected delete leaves the grid unchanged.
                                    await AffectivePsychDb.Delete(p => p.Id == obj.Data.Id);

                                    // Both affective and psychomotor syncs are started, without
                                    // waiting on either, so both local stores catch up with the
                                    // server.
                                    Sync.SynchroniseAffective().SafeFireAndForget();
                                    Sync.SynchronisePsychomotor().SafeFireAndForget();


                                    WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                    {
                                        Summary = $"Delete Psychomotor",
                                        Detail = response!.Message,
                                        Severity = NotificationSeverity.Success,
                                        CloseOnClick = true,
                                        Duration = 4000
                                    });

                                    // Reloading also rebuilds _allStudents, which drops the
                                    // deleted record's student if no other row refers to them.
                                    await LoadAffectivePsychomotor();
                                    await InvokeAsync(StateHasChanged);
                                }
                                else
                                {
                                    // Server answers other than the two accepted statuses keep the
                                    // local record and show the server's message as a warning.
                                    WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                    {
                                        Summary = $"Delete Psychomotor",
                                        Detail = response.Message,
                                        Severity = NotificationSeverity.Warning,
                                        CloseOnClick = true,
                                        Duration = 4000
                                    });
                                }
                            }
                            else
                            {
                                // A null response is shown as a connection error and nothing is
                                // deleted.
                                WeakReferenceMessenger.Default.Send(new NotificationMessage()
                                {
                                    Summary = $"Delete Psychomotor",
                                    Detail = @"Error connecting to server",
                                    Severity = NotificationSeverity.Error,
                                    CloseOnClick = true,
                                    Duration = 4000
                                });
                            }
                            // Runs for every confirmed delete that returns a response, including
                            // null, so the loader shown above is hidden on all of these paths.
                            Functions.ShowLoader(false);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

    }

    void Export(UIApplicationLayer.Models.ExportTypeEnum obj)
    {


    }
    /// <summary>
    /// The header picker reports a new class; the filter is rebuilt for it before the data is
    /// reloaded. The Post count is not recomputed here.
    /// </summary>
    async Task SelectedClassChanged(ClassId classId)
    {
        _selectedClassId = classId;
        await this.LoadExpression();
        await LoadAffectivePsychomotor();
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Only a reload and re-render happen here; the size parameter is not used.
    /// </summary>
    async Task PageSizeChanged(int size)
    {
        await LoadAffectivePsychomotor();
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Opens the add-or-modify dialog with the given id. The grid is not refreshed here; the
    /// refresh comes from the messenger handler when a successful-action message arrives.
    /// </summary>
    async Task PostPsych(AffectivePsychId id)
    {

        await DialogService.OpenAsync<AddModifyStudentPsychomotorDialog>("Add | Modify Psychomotor", new()
        {
            ["Id"] = id,
        }, new DialogOptions()
        {
            Resizable = true,
            Draggable = true,
            Width = "85%",
            Height = "85%",
            CloseDialogOnEsc = true,
            CloseDialogOnOverlayClick = false
        });
    }
    /// <summary>
    /// Same sequence as a class change: store the arm, rebuild the filter, reload, re-render.
    /// </summary>
    async Task ClassArmChanged(ClassArmId armId)
    {
        _selectedClassArmId = armId;
        await this.LoadExpression();
        await LoadAffectivePsychomotor();
        await InvokeAsync(StateHasChanged);
    }
}
