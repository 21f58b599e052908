/*
 * Loads the licence's classes and subjects once, sorts them by name, and shows them as two
 * side-by-side dropdowns bound two-way to Class and Subject. When IsTeacherSubject is set and the
 * user's UserId differs from AdminId, the teacher's assignments for the current session and term
 * narrow the classes. Through Subjects, they also narrow the subjects to those of the chosen
 * class. Picking a class tells the parent and clears a subject that no longer fits. Picking a
 * subject raises both SubjectChanged and SubjectEventChanged.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.AAAComponent;

/// <summary>Picks a class and one of its subjects; with IsTeacherSubject a teacher sees only the subjects assigned to him this term.</summary>
[Authorize]
public class ClassSubjectSelector : ComponentBase
{
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<TeachersSubjectModel> TeacherDb { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;

    [Parameter] public bool IsTeacherSubject { get; set; }
    [Parameter] public bool DisableClass { get; set; }
    [Parameter] public bool DisableSubject { get; set; }
    [Parameter] public string CssClass { get; set; } = string.Empty;
    [Parameter] public ClassId Class { get; set; }
    [Parameter] public EventCallback<ClassId> ClassChanged { get; set; }
    [Parameter] public SubjectId Subject { get; set; }
    [Parameter] public EventCallback<SubjectId> SubjectChanged { get; set; }
    [Parameter] public EventCallback<SubjectId> SubjectEventChanged { get; set; }

    private List<SchoolClassesModel> _classes = [];
    private List<SubjectModel> _allSubjects = [];
    /// <summary>
    /// Null means no teacher filter applies. An empty list means the teacher has no assignments, so
    /// nothing can be picked.
    /// </summary>
    private List<TeacherSubject>? _teacherSubjects;

    /// <summary>
    /// Subjects is worked out again on every read from the current Class, so it follows a class
    /// change at once. For example, with assignments (A, Maths) and (B, English) and Class = A,
    /// only Maths is offered.
    /// </summary>
    private IEnumerable<SubjectModel> Subjects => _teacherSubjects is null
        ? _allSubjects
        : _allSubjects.Where(s => _teacherSubjects.Any(t => t.ClassId == Class && t.SubjectId == s.Id));

    protected override async Task OnInitializedAsync()
    {
        _classes = (await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.ClassName).ToList();
        _allSubjects = (await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).OrderBy(p => p.SubjectName).ToList();
        // A user whose UserId equals AdminId keeps the full lists even when IsTeacherSubject is
        // set.
        if (IsTeacherSubject && SessionVariables.AdminId != SessionVariables.UserId)
        {
            var teacher = await TeacherDb.SelectOne(p => p.SessionId == SessionVariables.SessionId &&
                                                        p.TermId == SessionVariables.TermId && p.TeacherId == SessionVariables.UserId);
            // A missing teacher record becomes an empty list rather than null, so such a teacher
            // sees no classes instead of all of them.
            _teacherSubjects = teacher?.Subjects ?? [];
            // Only classes that have at least one assigned subject stay in the list.
            _classes = _classes.Where(c => _teacherSubjects.Any(t => t.ClassId == c.Id)).ToList();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.OpenComponent<RadzenStack>(2);
        builder.AddComponentParameter(3, "Orientation", Radzen.Orientation.Horizontal);
        builder.AddComponentParameter(4, "Gap", "0.5rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenDropDown<ClassId>>(0);
            stack.AddComponentParameter(1, "Data", _classes);
            stack.AddComponentParameter(2, "TextProperty", nameof(SchoolClassesModel.ClassName));
            stack.AddComponentParameter(3, "ValueProperty", nameof(SchoolClassesModel.Id));
            stack.AddComponentParameter(4, "Placeholder", "Select Class");
            stack.AddComponentParameter(5, "Disabled", DisableClass);
            stack.AddComponentParameter(6, "Value", Class);
            stack.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<ClassId>(this, ClassSelected));
            stack.AddComponentParameter(8, "Style", "width: 50%");
            stack.AddComponentParameter(9, "Name", "ClassSelector");
            stack.CloseComponent();

            stack.OpenComponent<RadzenDropDown<SubjectId>>(10);
            stack.AddComponentParameter(11, "Data", Subjects.ToList());
            stack.AddComponentParameter(12, "TextProperty", nameof(SubjectModel.SubjectName));
            stack.AddComponentParameter(13, "ValueProperty", nameof(SubjectModel.Id));
            stack.AddComponentParameter(14, "Placeholder", "Select Subject");
            // The subject list depends on Class, so it stays disabled until a class is chosen.
            stack.AddComponentParameter(15, "Disabled", DisableSubject || Class == ClassId.Empty);
            stack.AddComponentParameter(16, "Value", Subject);
            stack.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<SubjectId>(this, SubjectSelected));
            stack.AddComponentParameter(18, "Style", "width: 50%");
            stack.AddComponentParameter(19, "Name", "SubjectSelector");
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task ClassSelected(ClassId value)
    {
        // Class is set before the check below because Subjects reads it.
        Class = value;
        await ClassChanged.InvokeAsync(value);
        // For example, with Maths chosen under class A and then class B picked, Maths is not in
        // B's subjects, so Subject is reset to Empty and both subject callbacks fire.
        if (Subject != SubjectId.Empty && !Subjects.Any(s => s.Id == Subject))
            await SubjectSelected(SubjectId.Empty);
    }

    private async Task SubjectSelected(SubjectId value)
    {
        Subject = value;
        await SubjectChanged.InvokeAsync(value);
        // Both callbacks get the same value; the second lets a parent react without two-way
        // binding.
        await SubjectEventChanged.InvokeAsync(value);
    }
}
