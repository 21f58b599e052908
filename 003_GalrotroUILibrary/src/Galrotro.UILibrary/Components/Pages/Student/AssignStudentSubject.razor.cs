/*
 * A Blazor page for viewing and filtering the students who have subject assignments. Every filter
 * reads `_allClassStudents` and `_assignedClassSubjectsList`, which must be filled before any
 * filter runs, and writes its result into `_assignedClassStudents`. Filter properties such as
 * `AdminSelectedClass`, `AdminSelectedArmId`, `AdminSelectedSubject` and `SelectedSubject` start a
 * query from their setters without awaiting it. Each query then calls `StateHasChanged` itself.
 * Search boxes, context menus and a migration dialog that loads subjects from the server also work
 * on these lists.
 */
using AsyncAwaitBestPractices;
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
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Student;

[Authorize]
[Route("/Students/AssignSubject")]
public partial class AssignStudentSubject
{
    [Inject] private IClientServerSynchronise Sync { get; set; }

    [Inject] private UserLocalData SessionVariables { get; set; } = null!;

    [Inject] private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; } = null!;

    [Inject] private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; } = null!;

    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }

    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = null!;

    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;

    [Inject] private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; } = null!;


    /// <summary>
    /// The class list that `StudentSelected` searches to set `_class`.
    /// </summary>
    private List<SchoolClassesModel> _classes = new();

    private SchoolClassesModel _class;

    private StudentId _selectedStudent;

    private List<ClassArmsModel> _allClassesArm = new();
    /// <summary>
    /// The unfiltered student list that every query and search filters. It has no initial value
    /// here, so it must be assigned before any filter or search runs.
    /// </summary>
    private List<StudentDetailsModel> _allClassStudents;
    private List<StudentDetailsModel> _classStudents = new();
    private List<StudentDetailsModel> _assignedClassStudents = new();
    private List<SubjectModel> _subjects = new();

    /// <summary>
    /// Sets the display order of the subject lists. Ids that are not in it get an `IndexOf` of -1,
    /// so they sort ahead of all listed ids.
    /// </summary>
    private List<SubjectId> _arrangedSubjectsIds = new();

    private Expression<Func<StudentDetailsModel, bool>> _expression;


    private ClassId _adminSelectedClassId;

    /// <summary>
    /// Changing the class starts `AdminQueryStudent` without awaiting it, so the setter returns
    /// before `_assignedClassStudents` is refreshed.
    /// </summary>
    private ClassId AdminSelectedClass
    {
        get => _adminSelectedClassId;
        set
        {
            _adminSelectedClassId = value;
            AdminQueryStudent().SafeFireAndForget();
        }
    }


    private ClassArmId _adminSelectedArmId;

    /// <summary>
    /// Like `AdminSelectedClass`, setting the arm starts an unawaited `AdminQueryStudent`. The
    /// query filters by class and arm only when both are non-empty.
    /// </summary>
    private ClassArmId AdminSelectedArmId
    {
        get => _adminSelectedArmId;
        set
        {
            _adminSelectedArmId = value;
            AdminQueryStudent().SafeFireAndForget();
        }
    }

    private SubjectId _adminSelectedSubject;

    /// <summary>
    /// Setting the subject starts an unawaited `AdminQueryStudent`, which applies the subject
    /// filter with or without a class and arm.
    /// </summary>
    private SubjectId AdminSelectedSubject
    {
        get => _adminSelectedSubject;
        set
        {
            _adminSelectedSubject = value;
            AdminQueryStudent().SafeFireAndForget();
        }
    }

    private SubjectId _selectedSubject;

    /// <summary>
    /// Setting this starts `QueryStudentSubjects` without awaiting it. `SearchBox` also resets it
    /// to `Empty`, which starts another query.
    /// </summary>
    private SubjectId SelectedSubject
    {
        get => _selectedSubject;
        set
        {
            _selectedSubject = value;
            QueryStudentSubjects().SafeFireAndForget();
        }
    }

    /// <summary>
    /// Null becomes an empty sequence, the ids are sorted by their position in
    /// `_arrangedSubjectsIds`, and the result is materialised to keep the count. For example, with
    /// the arrangement [A, B, C] and the value [C, X, A], X gets index -1, so the result is [X, A,
    /// C] and the count is 3.
    /// </summary>
    private IEnumerable<SubjectId> SelectedStudentSubjects
    {
        get => _target;
        set
        {
            _target = value ?? [];

            _target = _target.OrderBy(p => _arrangedSubjectsIds.IndexOf(p)).ToList();

            _totalSubjectSelected = _target.Count();
        }
    }

    /// <summary>
    /// Sorts by the same order but leaves the result as a deferred `OrderBy`.
    /// `_arrangedSubjectsIds` is therefore read again each time the sequence is enumerated.
    /// </summary>
    private IEnumerable<SubjectId> AvailableSubject
    {
        get => _source;
        set
        {
            _source = value ?? [];

            _source = _source.OrderBy(p => _arrangedSubjectsIds.IndexOf(p));
        }
    }


    RadzenDataGrid<StudentDetailsModel>? _studentSubjectGrid;
    private List<StudentSubjectModel> _assignedClassSubjectsList = new();

    /// <summary>
    /// Kept equal to the size of `_target` by the `SelectedStudentSubjects` setter.
    /// </summary>
    private int _totalSubjectSelected = 0;

    private IEnumerable<SubjectId> _target = [];
    private IEnumerable<SubjectId> _source = [];


    private ClassTeacherModel _classTeacher;

    [Inject] private DialogService DialogService { get; set; }
    [Inject] private ContextMenuService ContextMenuService { get; set; } = default!;

    [Inject] private IHttpClientService HttpClient { get; set; }

    private bool _isVisible;







    /// <summary>
    /// Finds the chosen student's class, then leaves `_classStudents` holding only that student.
    /// The student is located by `Id` through the generated filter and then fetched again by its
    /// `UserId`. Both `First` calls throw if `_selectedStudent` is not in `_allClassStudents`.
    /// </summary>
    private async Task StudentSelected()
    {
        if (_selectedStudent == null) return;

        // `_class` stays null when no loaded class has the student's `ClassId`.
        _class = _classes.FirstOrDefault(p =>
            p.ClassId == _allClassStudents.First(p => p.Id == _selectedStudent).ClassId);


        var expr = GeneralQuery.GetExpression<StudentDetailsModel>(new QueryFilter("Id", _selectedStudent));

        var found = _allClassStudents.AsQueryable().Where(expr).First().UserId;

        var student = _allClassStudents.First(p => p.UserId == found);

        // Clearing first makes the single selected student replace any earlier selection.
        _classStudents.Clear();

        _classStudents.Add(student);

        await InvokeAsync(StateHasChanged);
    }




    /// <summary>
    /// The grid event handler is synchronous, so the async menu is started without awaiting it.
    /// </summary>
    private void RowRightClick(DataGridCellMouseEventArgs<StudentDetailsModel> obj)
    {
        RowContextMenu(obj).SafeFireAndForget();
    }

    /// <summary>
    /// Ignores an empty id, and ignores students that are not in the currently shown
    /// `_assignedClassStudents`, so no menu opens for them.
    /// </summary>
    private void IosContextMenu(IosContextMenuModel obj)
    {
        if (obj.Id == Guid.Empty) return;

        var res = _assignedClassStudents.FirstOrDefault(p => p.Id == new StudentId(obj.Id));

        if (res == null) return;

        ContextMenu(obj.MouseEvent, res);
    }


    /// <summary>
    /// Item values are enum members cast to int. The handler parses them back from the boxed value
    /// to compare. Delete is disabled while `SessionVariables` reports no internet.
    /// </summary>
    private void ContextMenu(MouseEventArgs mouseEvent, StudentDetailsModel data)
    {
        var menuItems = new List<ContextMenuItem>
        {
            new()
            {
                Text = "Modify",
                Value = (int)StudentContextMenuModel.Modify,
                Icon = "edit"
            },
            new()
            {
                Text = "Delete",
                Value = (int)StudentContextMenuModel.Delete,
                Icon = "delete",
                Disabled = !SessionVariables.IsInternetAvailable
            }
        };

        ContextMenuService.Open(mouseEvent, menuItems, OnItemSelected);

        void OnItemSelected(MenuItemEventArgs e)
        {
            if (int.Parse(e.Value.ToString()!) == (int)StudentContextMenuModel.Modify)
            {
            }
            else if (int.Parse(e.Value.ToString()!) == (int)StudentContextMenuModel.Delete)
            {
            }
        }
    }


    /// <summary>
    /// Resets the subject filter before searching, and that reset also starts a
    /// `QueryStudentSubjects` run. A blank search reloads the assigned list. Otherwise it matches
    /// first name, surname or other names as a case-insensitive substring, keeps only students that
    /// have an assignment record, and sorts by surname then first name. For example, "ann" matches
    /// a first name of "Joanne".
    /// </summary>
    private async Task SearchBox(string search)
    {
        if (SelectedSubject != SubjectId.Empty)
        {
            SelectedSubject = SubjectId.Empty;
        }

        if (string.IsNullOrWhiteSpace(search))
        {
            await LoadAssignedSubjects();
            await InvokeAsync(StateHasChanged);
            return;
        }

        _assignedClassStudents = _allClassStudents.Where(p =>
                (p.Firstname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                p.Surname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (p.Othernames != null && p.Othernames.Contains(search, StringComparison.OrdinalIgnoreCase))) &&
                _assignedClassSubjectsList.Any(a =>
                    a.StudentId == p.Id))
            .OrderBy(p => p.Surname)
            .ThenBy(p => p.Firstname)
            .ToList();


        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// With no subject chosen, this shows every student with any assignment record, in
    /// `_allClassStudents` order and unsorted. With a subject chosen, it keeps the students whose
    /// records list that subject and sorts them by surname then first name.
    /// </summary>
    private async Task QueryStudentSubjects()
    {
        if (SelectedSubject == SubjectId.Empty)
        {
            _assignedClassStudents = _allClassStudents.Where(p =>
                    _assignedClassSubjectsList.Any(q => q.StudentId == p.Id))
                .ToList();
        }
        else
        {
            var assignedClassSubjectsList = _assignedClassSubjectsList.Where(p => p.SubjectList.Contains(SelectedSubject)).ToList();


            _assignedClassStudents = _allClassStudents.Where(p =>
                    assignedClassSubjectsList.Any(a =>
                        a.StudentId == p.Id))
                .OrderBy(p => p.Surname)
                .ThenBy(p => p.Firstname)
                .ToList();
        }


        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// When both class and arm are set, this shows the students with records in that class and arm.
    /// If a subject is also set, it narrows them to the students holding that subject. When only a
    /// subject is set, it searches all students. With no subject and an incomplete class/arm pair,
    /// `_assignedClassStudents` is left unchanged.
    /// </summary>
    private async Task AdminQueryStudent()
    {
        if (AdminSelectedClass != ClassId.Empty && AdminSelectedArmId != ClassArmId.Empty)
        {
            var expr = GeneralQuery.GetExpression<StudentSubjectModel>(new QueryFilter("ClassId", AdminSelectedClass),
                new QueryFilter("ArmId", AdminSelectedArmId));

            var assigned = _assignedClassSubjectsList.AsQueryable().Where(expr).Select(p => p.StudentId).ToList();


            var student = _allClassStudents.Where(p => assigned.Contains(p.Id)) .ToList();

            _assignedClassStudents = student;

            if (AdminSelectedSubject != SubjectId.Empty)
            {
                // These subject matches come from records of every class, but intersecting them
                // with the class-and-arm students restricts the result to that class and arm.
                var studentAssigned = _assignedClassSubjectsList.Where(p => p.SubjectList.Contains(AdminSelectedSubject)).ToList();

                var filteredSubject = student.Where(p => studentAssigned.Any(a => a.StudentId == p.Id)).ToList();

                _assignedClassStudents = filteredSubject;
            }
        }
        else
        {
            if (AdminSelectedSubject != SubjectId.Empty)
            {
                var studentAssigned = _assignedClassSubjectsList.Where(p => p.SubjectList.Contains(AdminSelectedSubject)).ToList();

                var filteredSubject = _allClassStudents.Where(p => studentAssigned.Any(a => a.StudentId == p.Id)).ToList();

                _assignedClassStudents = filteredSubject;
            }
        }



        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Without a complete class/arm pair, a blank search empties the list. A non-blank search
    /// matches names across all students, whether or not they have assignments. With a pair, a
    /// blank search falls back to `AdminQueryStudent`, and a non-blank one matches names among that
    /// class and arm's assigned students. `AdminSelectedSubject` is not applied to name matches.
    /// </summary>
    private async Task AdminSearchBox(string search)
    {
        if (AdminSelectedClass == ClassId.Empty || AdminSelectedArmId == ClassArmId.Empty)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                _assignedClassStudents = [];
                await InvokeAsync(StateHasChanged);
                return;
            }

            _assignedClassStudents = _allClassStudents.Where(p =>
                    p.Firstname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    p.Surname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    (p.Othernames != null && p.Othernames.Contains(search, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(p => p.Surname)
                .ThenBy(p => p.Firstname)
                .ToList();


            await InvokeAsync(StateHasChanged);
            return;
        }

        if (string.IsNullOrWhiteSpace(search))
        {
            await AdminQueryStudent();
            await InvokeAsync(StateHasChanged);
            return;
        }


        var expr = GeneralQuery.GetExpression<StudentSubjectModel>(new QueryFilter("ClassId", AdminSelectedClass),
            new QueryFilter("ArmId", AdminSelectedArmId));

        var assigned = _assignedClassSubjectsList.AsQueryable().Where(expr).Select(p => p.StudentId).ToList();


        _assignedClassStudents = _allClassStudents.Where(p =>
                assigned.Contains(p.Id) && (p.Firstname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                p.Surname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (p.Othernames != null && p.Othernames.Contains(search, StringComparison.OrdinalIgnoreCase))))
            .OrderBy(p => p.Surname)
            .ThenBy(p => p.Firstname)
            .ToList();


        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Fetches the previous subject assignments with a three-minute timeout. A null result shows a
    /// connection alert, and an empty list shows an informational alert. Otherwise the list is
    /// passed to the migration dialog as its `PreviousSubject` parameter. The loader is hidden on
    /// each return path, and on the dialog path only after the awaited dialog closes.
    /// </summary>
    private async Task MigratePreviousStudentSubject()
    {
        Functions.ShowLoader(true);
        var cancelToken = new CancellationTokenSource(TimeSpan.FromMinutes(3)).Token;

        var found = await HttpClient.HttpClientQueryGet<List<StudentSubjectModel>>("",
            "Student", "GetPreviousSubjects", cancelToken);
        if (found == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "Error connecting to server",
                AlertStyle = AlertStyle.Info,
                Variant = Variant.Filled
            });
            Functions.ShowLoader(false);
            return;
        }

        if (found.Count <= 0)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "No Student Previous Subjects is returned"
            });
            Functions.ShowLoader(false);
            return;
        }


        await DialogService.OpenAsync<MigratePreviousStudentSubjectsComponent>(
            "Migrate Student Subjects",
            new Dictionary<string, object>
            {
                { "PreviousSubject", found }
            },
            new DialogOptions
            {
                Resizable = true,
                Draggable = true,
                Width = "70%",
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false
            });

        Functions.ShowLoader(false);
    }
}
