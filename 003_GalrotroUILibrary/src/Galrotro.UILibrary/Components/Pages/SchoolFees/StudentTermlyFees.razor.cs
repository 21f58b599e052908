/*
 * Shows authorised users the school fee payments recorded for students, in a Radzen data grid
 * built by hand in the render tree. On initialisation it loads the license's classes, staff, arms
 * and the user's roles from local stores. LoadTermlyFees then fills the fee rows and the matching
 * students, which every column template reads for names, classes and arms. Changing the class or
 * arm in the grid header goes through property setters that start a reload without awaiting it.
 * Add, modify and receipt actions open dialogs, while delete asks the server first and removes the
 * local row only when the server reports success.
 */
using System.IO;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.AAAComponent;
using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.SchoolFees;

/// <summary>
/// Only authorised users can reach this component, and it is routed at the given path.
/// </summary>
[Authorize]
[Route("/SchoolFee/StudentFee")]
public class StudentTermlyFees : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Empty until OnInitializedAsync copies the session roles, so the Add button and the context
    /// menu items stay hidden until then.
    /// </summary>
    private          List<ApplicationRoles.Roles> _roles = [];
    /// <summary>
    /// The rows bound to the grid. Each load assigns a new list, keeping only fees whose student is
    /// also in _studentList.
    /// </summary>
    private          List<StudentSchoolFeesModel> _studentFeesList = [];
    /// <summary>
    /// Students behind the current rows. FindStudent searches this list for the Name, Reg. Number,
    /// Class and Arm columns.
    /// </summary>
    private          IList<StudentDetailsModel>   _studentList = new List<StudentDetailsModel>();
    /// <summary>
    /// Every class of the license, not only the filtered ones. The Class column resolves a
    /// student's current class against this list.
    /// </summary>
    private          List<SchoolClassesModel>     _allClassList = [];
    private          List<ClassArmsModel>         _armsList = [];
    private          List<StaffModel>             _staffList = [];
    /// <summary>
    /// The grid fills the three placeholders with the current record, the page and the total count.
    /// </summary>
    private readonly string                       _pagingSummaryFormat = "Displaying record {0} of {1} (total {2} records)";
    /// <summary>
    /// Starts at 5 and is overwritten by PageSizeChanged.
    /// </summary>
    private          int                          _pageSize = 5;

    /// <summary>
    /// Set by the reference capture in BuildContent, so it stays null until the grid has rendered
    /// once.
    /// </summary>
    private RadzenDataGrid<StudentSchoolFeesModel> _studentFeesGrid = null!;

    /// <summary>
    /// ClassId.Empty means no class filter. LoadTermlyFees reads the backing fields directly, while
    /// the property setters also start a reload.
    /// </summary>
    private ClassId    _selectedClassId;
    private ClassArmId _selectedArmId;
    /// <summary>
    /// Built by LoadClass: an "All Class" entry plus the classes named by school fees of the
    /// current session and term.
    /// </summary>
    private List<SchoolClassesModel> _classes = null!;

    [Inject] private UserLocalData                               SessionVariables   { get; set; } = null!;
    [Inject] private ILocalDataAccess<StaffModel>                StaffDb            { get; set; } = null!;
    [Inject] private ILocalDataAccess<SchoolFeeModel>            SchoolFeesDb       { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentSchoolFeesModel>    StudentFeesDb      { get; set; } = null!;
    [Inject] private ILocalDataAccess<SchoolClassesModel>        ClassDb            { get; set; } = null!;
    [Inject] private ILocalDataAccess<ClassArmsModel>            ArmDb              { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentDetailsModel>       StudentDb          { get; set; } = null!;
    [Inject] private IHttpClientService                          HttpClient         { get; set; } = null!;
    [Inject] private IClientServerSynchronise                    Sync               { get; set; } = null!;
    [Inject] private DialogService                               DialogService      { get; set; } = null!;
    [Inject] private ContextMenuService                          ContextMenuService { get; set; } = null!;

    /// <summary>
    /// Wraps everything in a fieldset whose ChildContent is BuildContent. The fixed sequence
    /// numbers let Blazor's diff match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Student Fee");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // The Add button is rendered only for users holding the add role. It passes
        // StudentFeesId.Empty, whereas the Modify menu item passes the row's own Id.
        if (_roles.Contains(ApplicationRoles.Roles.ADD_SCHOOL_FEES_FOR_STUDENT))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-4 p-3");
            builder.OpenComponent<RadzenButton>(2);
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(StudentFeesId.Empty)));
            builder.AddComponentParameter(4, "Text", "Add Student Fee");
            builder.AddComponentParameter(5, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(6, "Icon", "add_circle");
            builder.AddComponentParameter(7, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(8, "Shade", Shade.Default);
            builder.AddComponentParameter(9, "Variant", Variant.Filled);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(10, "<hr class=\"mb-3\">");
        }

        builder.OpenComponent<RadzenDataGrid<StudentSchoolFeesModel>>(11);
        builder.AddComponentParameter(12, "FilterPopupRenderMode", PopupRenderMode.Initial);
        builder.AddComponentParameter(13, "AllowPaging", true);
        builder.AddComponentParameter(14, "ColumnWidth", "160px");
        builder.AddComponentParameter(15, "AllowSorting", true);
        // A fresh list is assigned on every load, so the grid receives a new Data reference on the
        // next render.
        builder.AddComponentParameter(16, "Data", (IEnumerable<StudentSchoolFeesModel>)_studentFeesList);
        builder.AddComponentParameter(17, "PagingSummaryFormat", _pagingSummaryFormat);
        builder.AddComponentParameter(18, "ShowPagingSummary", true);
        builder.AddComponentParameter(19, "AllowAlternatingRows", true);
        // A right-click on any cell opens the role-based menu built in RowRightClick.
        builder.AddComponentParameter(20, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<StudentSchoolFeesModel>>(this, RowRightClick));
        builder.AddComponentParameter(21, "ShowEmptyMessage", true);
        // Changing the page and changing the page size both reload the rows from the local store.
        builder.AddComponentParameter(22, "Page", EventCallback.Factory.Create<PagerEventArgs>(this, PageChanged));
        builder.AddComponentParameter(23, "PageSizeChanged", EventCallback.Factory.Create<int>(this, PageSizeChanged));
        builder.AddComponentParameter(24, "EmptyText", "No records to display.");
        builder.AddComponentParameter(25, "EmptyTemplate", (RenderFragment)(b =>
            b.AddMarkupContent(0, "<p style=\"color: lightgrey; font-size: 24px; text-align: center; margin: 2rem;\">No records to display.</p>")));
        builder.AddComponentParameter(26, "HeaderTemplate", (RenderFragment)BuildHeader);
        builder.AddComponentParameter(27, "Columns", (RenderFragment)BuildColumns);
        // Keeps the rendered grid instance so _studentFeesGrid can be used after the first render.
        builder.AddComponentReferenceCapture(28, value => _studentFeesGrid = (RadzenDataGrid<StudentSchoolFeesModel>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The header hosts the class and arm pickers, bound two-way through SelectedClassId and
    /// SelectedArmId. PDF and Excel export are turned off there.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DatagridHeaderComponent>(0);
        builder.AddComponentParameter(1, "ShowClass", true);
        builder.AddComponentParameter(2, "ShowPdfExport", false);
        builder.AddComponentParameter(3, "ShowExcelExport", false);
        builder.AddComponentParameter(4, "ShowClassArm", true);
        builder.AddComponentParameter(5, "ExportChanged", EventCallback.Factory.Create<ExportTypeEnum>(this, Export));
        builder.AddComponentParameter(6, "ViewAllStudent", true);
        builder.AddComponentParameter(7, "SelectAllClass", true);
        builder.AddComponentParameter(8, "SelectAllArms", true);
        builder.AddComponentParameter(9, "Style", "width: 100%;");
        builder.AddComponentParameter(10, "SelectedArm", SelectedArmId);
        // The changed callbacks assign through the property setters, so picking a value starts
        // LoadTermlyFees.
        builder.AddComponentParameter(11, "SelectedArmChanged", EventCallback.Factory.Create<ClassArmId>(this, value => SelectedArmId = value));
        builder.AddComponentParameter(12, "Class", SelectedClassId);
        builder.AddComponentParameter(13, "ClassChanged", EventCallback.Factory.Create<ClassId>(this, value => SelectedClassId = value));
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // The row number is the fee's position in _studentFeesList plus one, so the third list
        // item shows 3. It follows the list order, not the grid's sorting or paging, and a missing
        // Id gives FindIndex -1, which shows as 0.
        AddColumn(builder, 0, "#", width: "60px", template: data => b =>
            b.AddContent(0, _studentFeesList.FindIndex(p => p.Id == data.Id) + 1));

        // The passport column is marked fixed, so AddColumn turns off sorting, filtering, grouping
        // and reordering for it.
        AddColumn(builder, 1, "Passports", width: "100px", fixedColumn: true, template: s => b =>
        {
            b.OpenComponent<StudentPassport>(0);
            b.AddComponentParameter(1, "UseLocalPassport", true);
            b.AddComponentParameter(2, "StudentId", s.StudentId);
            b.CloseComponent();
        });

        // The null-conditional call leaves the cell blank when the fee's student is not among the
        // loaded students.
        AddColumn(builder, 2, "Name", whiteSpace: WhiteSpace.Truncate, template: fee => b =>
            b.AddContent(0, FindStudent(fee.StudentId)?.Fullname()));

        AddColumn(builder, 3, "Reg. Number", template: fee => b =>
            b.AddContent(0, FindStudent(fee.StudentId)?.RegistrationNumber));

        // Resolves the student's current class against _allClassList; no student or no matching
        // class renders nothing.
        AddColumn(builder, 4, "Class", template: fee => b =>
        {
            var student = FindStudent(fee.StudentId);
            if (student != null)
                b.AddContent(0, _allClassList.FirstOrDefault(p => p.Id == student.CurrentClassId)?.ClassName);
        });

        AddColumn(builder, 5, "Arm", template: fee => b =>
        {
            var student = FindStudent(fee.StudentId);
            if (student != null)
                b.AddContent(0, _armsList.FirstOrDefault(p => p.Id == student.ClassArmId)?.Name);
        });

        // "C" formats the amount as currency using the session culture's symbol, decimal places
        // and separators.
        AddColumn(builder, 6, "Amount", template: fee => b =>
            b.AddContent(0, fee.Amount.ToString("C", SessionVariables.DefaultCulture)));

        // The only column bound through Property, so the grid sorts and filters it on the
        // Narration value directly.
        AddColumn(builder, 7, "Narration", property: "Narration", whiteSpace: WhiteSpace.Truncate);

        // Renders abbreviated weekday, two-digit day, abbreviated month and four-digit year.
        AddColumn(builder, 8, "Added", template: fee => b =>
            b.AddContent(0, fee.Date.ToString("ddd dd MMM, yyyy")));

        AddColumn(builder, 9, "Posted By", template: fee => b =>
            b.AddContent(0, _staffList.FirstOrDefault(p => p.Id == fee.AddedBy)?.Fullname()));

        // A preview button appears only when DirectUrl has text. The return keeps the "None" span
        // from being added after the button.
        AddColumn(builder, 10, "Receipt", template: fee => b =>
        {
            if (!string.IsNullOrWhiteSpace(fee.DirectUrl))
            {
                b.OpenComponent<RadzenButton>(0);
                b.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewReceipt(fee.DirectUrl)));
                b.AddComponentParameter(2, "Icon", "preview");
                b.AddComponentParameter(3, "Size", ButtonSize.Small);
                b.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Base);
                b.CloseComponent();
                return;
            }

            b.AddMarkupContent(5, "<span>None</span>");
        });

        // A default LastModified counts as never synchronised and shows "No"; any other value is
        // converted to local time first.
        AddColumn(builder, 11, "Last Sync", template: sync => b =>
            b.AddContent(0, sync.LastModified != default
                ? sync.LastModified.ToLocalTime().ToString("ddd dd MMM, yyyy tt")
                : "No"));
    }

    /// <summary>
    /// Each column sits in a region keyed by its sequence, so the inner sequence numbers restart at
    /// 0 for every column without clashing. Parameters left null are not added at all, so the
    /// grid's own defaults apply to them.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, string title,
                                  string? width = null, string? property = null, WhiteSpace? whiteSpace = null,
                                  bool fixedColumn = false, RenderFragment<StudentSchoolFeesModel>? template = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDataGridColumn<StudentSchoolFeesModel>>(0);
        builder.AddComponentParameter(1, "Title", title);

        if (width is not null)
            builder.AddComponentParameter(2, "Width", width);

        if (property is not null)
            builder.AddComponentParameter(3, "Property", property);

        if (whiteSpace is not null)
            builder.AddComponentParameter(4, "WhiteSpace", whiteSpace.Value);

        if (fixedColumn)
        {
            builder.AddComponentParameter(5, "Sortable", false);
            builder.AddComponentParameter(6, "Filterable", false);
            builder.AddComponentParameter(7, "Groupable", false);
            builder.AddComponentParameter(8, "Reorderable", false);
        }

        if (template is not null)
            builder.AddComponentParameter(9, "Template", template);

        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A linear search run for every cell that needs a student, giving null when the id is not in
    /// _studentList.
    /// </summary>
    private StudentDetailsModel? FindStudent(StudentId id) => _studentList.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// The IsRegistered check keeps a second initialisation from adding a duplicate handler.
    /// Messages can arrive outside the renderer's context, so the handler re-renders through
    /// InvokeAsync and reloads only when the action succeeded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, w) =>
            {
                if (w.IsActionSuccessful)
                {
                    await LoadTermlyFees();
                    await LoadClass(); 
                    await InvokeAsync(StateHasChanged);
                }
            });
        }

        // Class and staff lookups are scoped to the session's license and must finish before
        // LoadClass, which filters _allClassList.
        _allClassList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
        _staffList    = await StaffDb.Select(p    => p.LicenseId == SessionVariables.LicenseId);

        _roles = SessionVariables.Roles();

        // LoadClass runs before LoadTermlyFees, so the arms list is ready for the Arm column when
        // the rows render.
        await LoadClass();
        await LoadTermlyFees();
    }

    /// <summary>
    /// The setter stores the value and returns at once. SafeFireAndForget runs ClassChanged in the
    /// background, and LoadTermlyFees re-renders itself when it finishes.
    /// </summary>
    private ClassId SelectedClassId
    {
        get => _selectedClassId;
        set
        {
            _selectedClassId = value;
            ClassChanged().SafeFireAndForget();
        }
    }

    private ClassArmId SelectedArmId
    {
        get => _selectedArmId;
        set
        {
            _selectedArmId = value;
            ClassChanged().SafeFireAndForget();
        }
    }

    /// <summary>
    /// Collects every class id named by the current session and term's school fees. A null fee or
    /// null Classes adds nothing. Classes are then matched from _allClassList, made distinct and
    /// sorted by name. For fees A [c1, c2] and B [c2], classIds is [c1, c2, c2], and the Where over
    /// _allClassList still yields c1 and c2 only once. "All Class" is sorted along with the rest
    /// rather than pinned first. Arms for the license are loaded at the end.
    /// </summary>
    private async Task LoadClass()
    {
        var classes = new List<SchoolClassesModel>(1)
        {
            new() { Id = ClassId.Empty, ClassName = "All Class" }
        };

        var fees = await SchoolFeesDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);

        var classIds = new List<ClassId>();
        fees.ForEach(o => classIds.AddRange(o?.Classes ?? []));
        classes.AddRange(_allClassList.Where(p => classIds.Any(q => q == p.Id)));

        _classes = classes.DistinctBy(p => p.Id).OrderBy(p => p.ClassName).ToList();

        _armsList = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId);
    }

    /// <summary>
    /// Starts from all fee rows of the license. With a class chosen, it narrows them to rows whose
    /// school fee covers that class, and the arm too when one is chosen. Students are then loaded
    /// with the same class and arm conditions, and only rows whose student was loaded are kept.
    /// Example: class c1 is chosen and a fee covering c1 and c2 was paid by a student now in c2.
    /// The student query excludes that student, so the row is dropped.
    /// </summary>
    private async Task LoadTermlyFees()
    {
        Expression<Func<StudentSchoolFeesModel, bool>> predicate = p => p.LicenseId == SessionVariables.LicenseId;

        if (_selectedClassId != ClassId.Empty)
        {
            var schoolFee = _selectedArmId == ClassArmId.Empty
                ? await SchoolFeesDb.Select(p   => p.Classes.Contains(_selectedClassId))
                : await SchoolFeesDb.Select(p   => p.Classes.Contains(_selectedClassId) && p.Arms.Contains(_selectedArmId));

            // No school fee matches the filter, so both lists are cleared and the grid renders
            // empty instead of falling back to every license row.
            if (schoolFee.Count == 0)
            {
                _studentFeesList = [];
                _studentList = [];
                await InvokeAsync(StateHasChanged);
                return;
            }

            // Combines the license condition with membership in the matched school fee ids.
            predicate                        = predicate.AndAlso(p => schoolFee.Select(q => q.Id).Any(a => a == p.SchoolFeeId));
        }

        var studentFeesList = await StudentFeesDb.Select(predicate);

        //Load Student
        if (_selectedClassId == ClassId.Empty)
        {
            // With no class chosen, loads every student who appears in the fee rows. The lambda
            // parameter is named _.
            _studentList = await StudentDb.Select(_ => studentFeesList.Select(p => p.StudentId).Any(q => q == _.Id));

        }
        else if (_selectedArmId == ClassArmId.Empty)
        {
            _studentList = await StudentDb.Select(p => p.CurrentClassId == _selectedClassId && studentFeesList.Select(p => p.StudentId).Any(a => a == p.Id));

        }
        else
        {
            _studentList = await StudentDb.Select(p => p.CurrentClassId == _selectedClassId && p.ClassArmId == _selectedArmId && studentFeesList.Select(p => p.StudentId).Any(a => a == p.Id));
        }
        // Drops fee rows whose student was filtered out above, so every remaining row has a
        // student for FindStudent.
        _studentFeesList = studentFeesList.Where(p => _studentList.Any(q => q.Id == p.StudentId)).ToList();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Waits until the dialog closes without reloading here. The list refreshes when a successful
    /// SuccessfulActionModel arrives through the handler registered in OnInitializedAsync.
    /// </summary>
    private async Task Add(StudentFeesId id)
    {
        await DialogService.OpenAsync<AddModifyStudentFeesDialog>("Add Student Fees", new Dictionary<string, object>
            {
                { "Id", id }
            },
            new DialogOptions
            {
                Resizable      = true, Draggable = true, Width = "70%", CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false
            });
    }


    /// <summary>
    /// Rows are reloaded from the local store; the pager arguments are not used.
    /// </summary>
    private async Task PageChanged(PagerEventArgs obj)
    {
        await LoadTermlyFees();
    }

    /// <summary>
    /// Menu values are 1 for Modify and 2 for Delete, and each item needs its own role. Delete is
    /// disabled while offline because it calls the server. With neither role, an empty menu is
    /// opened.
    /// </summary>
    private void RowRightClick(DataGridCellMouseEventArgs<StudentSchoolFeesModel> obj)
    {
        var menuItems = new List<ContextMenuItem>();

        if (_roles.Contains(ApplicationRoles.Roles.UPDATE_SCHOOL_FEES_FOR_STUDENT))
            menuItems.Add(new ContextMenuItem { Text = "Modify", Value = 1, Icon = "edit" });

        if (_roles.Contains(ApplicationRoles.Roles.DELETE_SCHOOL_FEES_FOR_STUDENT))
        {
            menuItems.Add(new ContextMenuItem { Text = "Delete", Value = 2, Icon  = "delete", Disabled = !SessionVariables.IsInternetAvailable });
        }


        ContextMenuService.Open(obj, menuItems, async e =>
                                                {
                                                    // Closes the menu before the awaited work, so it
                                                    // does not stay open during the confirm dialog.
                                                    ContextMenuService.Close();
                                                    switch (e.Value)
                                                    {
                                                        case 2:
                                                            // The student is fetched only to name them in the
                                                            // prompt. Each name part is HTML-encoded because it
                                                            // is placed inside markup containing a bold tag; a
                                                            // missing student gives empty parts.
                                                            var st = await StudentDb.SelectOne(p => p.Id == obj.Data.StudentId);
                                                            var result = await DialogService.Confirm(
                                                                GetRf.Rf($"Do you wish to delete <b>{System.Net.WebUtility.HtmlEncode(st?.Surname)} {System.Net.WebUtility.HtmlEncode(st?.Firstname)} {System.Net.WebUtility.HtmlEncode(st?.Othernames)} School Fees</b>?"), "Delete Student Fee", new ConfirmOptions
                                                                {
                                                                    Resizable      = false,
                                                                    Draggable      = false,
                                                                    CloseDialogOnEsc          = true, CloseDialogOnOverlayClick = true,
                                                                    ShowClose      = true, ShowTitle                 = true,
                                                                    CancelButtonText         = "No", OkButtonText              = "Delete"
                                                                });

                                                            // Confirm yields a nullable bool, so dismissing the
                                                            // dialog counts the same as "No".
                                                            if (result is true)
                                                            {
                                                                // The server call is cancelled if it takes longer
                                                                // than two minutes.
                                                                var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                                                                WeakReferenceMessenger.Default.Send(new ShowLoaderModel{ShowLoader = true});
                                                                var deletedQueryMessage = await HttpClient.HttpClientDelete<QueryMessage, StudentFeesId>(obj.Data.Id, "SchoolFees",
                                                                    "DeleteStudentFee", cts);

                                                                // A null reply means no response came back from the
                                                                // server.
                                                                if (deletedQueryMessage is null)
                                                                    WeakReferenceMessenger.Default.Send(new NotificationMessage
                                                                    {
                                                                        Summary     = "Delete Student School Fee", Detail = "Error connecting to server", Severity = NotificationSeverity.Error,
                                                                        CloseOnClick = true,              Duration  = 4000
                                                                    });
                                                                else if (deletedQueryMessage.StatusCode == QueryMessage.Status.Success)
                                                                {
                                                                    // The local row is removed only after the server
                                                                    // confirms. A background sync follows, and the list
                                                                    // is reloaded so the row disappears.
                                                                    await StudentFeesDb.Delete(p => p.Id == obj.Data.Id);
                                                                    Sync.SynchroniseStudentFees().SafeFireAndForget();

                                                                    WeakReferenceMessenger.Default.Send(new NotificationMessage
                                                                    {
                                                                        Summary     = "Delete Student School Fee", Detail = deletedQueryMessage.Message, Severity = NotificationSeverity.Success,
                                                                        CloseOnClick = true,              Duration  = 4000
                                                                    });

                                                                    await LoadTermlyFees();
                                                                    await InvokeAsync(StateHasChanged);
                                                                }
                                                                else
                                                                    WeakReferenceMessenger.Default.Send(new NotificationMessage
                                                                    {
                                                                        Summary     = "Delete Student School Fee", Detail = deletedQueryMessage.Message, Severity = NotificationSeverity.Warning,
                                                                        CloseOnClick = true,              Duration  = 4000
                                                                    });

                                                                // The loader is hidden after any of the three
                                                                // outcomes.
                                                                WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                                                            }

                                                            break;

                                                        case 1:
                                                            await Add(obj.Data.Id);
                                                            break;
                                                    }
                                                });
    }

    /// <summary>
    /// Uses the class and arm fields the setters have already stored.
    /// </summary>
    private async Task ClassChanged()
    {
        await LoadTermlyFees();
    }

    private async Task Export(ExportTypeEnum type)
    {
        var grid = _studentFeesGrid.Query;
    }

    /// <summary>
    /// Stores the new size and reloads the rows.
    /// </summary>
    private async Task PageSizeChanged(int size)
    {
        _pageSize = size;
        await LoadTermlyFees();
    }

    /// <summary>
    /// Shows or hides the loader by sending a ShowLoaderModel message.
    /// </summary>
    private void ShowLoader(bool show)
    {
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = show });
    }

    /// <summary>
    /// Any name not ending exactly in ".pdf" goes to the image preview. The comparison is
    /// case-sensitive, so "x.PDF" takes the image branch.
    /// </summary>
    private async Task ViewReceipt(string filename)
    {
        ShowLoader(true);
        if (Path.GetExtension(filename) != ".pdf")
        {
            //Image

            await DialogService.OpenAsync<ImagePreviewComponent>("Receipt Preview", new Dictionary<string, object>
                {
                    { "Filename", filename }
                },
                new DialogOptions
                {
                    Resizable      = false, Draggable = true, CloseDialogOnEsc        = false,
                    CloseDialogOnOverlayClick = false,         Style                   = "width: 60%; height: 70%; min-height:auto;min-width:auto;width:auto",
                    ShowClose                 = true,          ShowTitle               = true
                });
        }
        else
        {
            // The PDF viewer gets the file name with IsLocal set to false.
            await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf", new Dictionary<string, object>
                {
                    { "Filename", filename }, { "IsLocal", false }
                },
                new DialogOptions
                {
                    Resizable      = false, Draggable = true, CloseDialogOnEsc        = false,
                    CloseDialogOnOverlayClick = false,         Style                   = "width: 60%; height: 70%",
                    ShowClose                 = true,          ShowTitle               = true
                });
        }

        // OpenAsync finishes only when the dialog closes, so the loader stays visible until the
        // preview is dismissed.
        ShowLoader(false);
    }
}
