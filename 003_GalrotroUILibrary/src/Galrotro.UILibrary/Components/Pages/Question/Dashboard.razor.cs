/*
 * Loads the data for a question summary dashboard, choosing what to load by whether the signed-in
 * user is the license admin. Admins get every subject, class and term under the license, plus a
 * summary fetched over HTTP. Other users get only the classes and subjects in their
 * teacher-subject record for the current session and term, grouped into one view model per class.
 * Both paths then read the current term name for the title, hide the loader and mark the page
 * visible.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace Galrotro.UILibrary.Components.Pages.Question;

[Authorize]
[Route("/Question/Dashboard")]
public partial class Dashboard
{
    [Inject] private ILocalDataAccess<TeachersSubjectModel> TeacherDb { get; set; }
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private IHttpClientService Client { get; set; }
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; }
    private readonly List<ClassSubjectQuestionViewModel> _allClasses = new();
    private List<SchoolClassesModel> _classes = new();
    private List<SubjectModel> _subjects = new();
    private List<TermModel> _allTerms = new();
    private RadzenDataGrid<ClassSubjectQuestionViewModel> _grid;
    private string _title;
    private List<QuestionSummaryModel> _questionSummary = new();
    /// <summary>
    /// Stays false until initialization finishes loading.
    /// </summary>
    private bool _visible;

    protected override async Task OnInitializedAsync()
    {
        Functions.ShowLoader(true);
        // The admin is recognised only by the user id equalling the admin id.
        if (SessionVariables.AdminId == SessionVariables.UserId)
        {
            _subjects = await SubjectDb.Select(p =>
                p.LicenseId == SessionVariables.LicenseId);
            _classes = await ClassDb.Select(p =>
                p.LicenseId == SessionVariables.LicenseId);
            _allTerms = await TermDb.Select(p =>
                p.LicenseId == SessionVariables.LicenseId);

            await LoadQuestionSummary(true);
        }
        else
        {
            var teacherSubjects = await TeacherDb.SelectOne(p =>
                p.SessionId == SessionVariables.SessionId &&
                p.TermId == SessionVariables.TermId &&
                p.TeacherId == SessionVariables.UserId);
            // With no matching record, the class, subject and grouping lists stay empty.
            if (teacherSubjects is not null)
            {
                _classes = await ClassDb.Select(p => teacherSubjects
                    .Subjects.Select(a => a.ClassId)
                    .Any(q => q == p.Id));

                _subjects = await SubjectDb.Select(p => teacherSubjects.Subjects
                    .Select(a => a.SubjectId).Any(q => q == p.Id));

                // Entries (A, Math), (A, English) and (B, Math) give two rows: class A with [Math,
                // English] and class B with [Math].
                foreach (var subjectList in from p in teacherSubjects.Subjects
                             group p by p.ClassId)
                {
                    _allClasses.Add(new ClassSubjectQuestionViewModel
                    {
                        ClassId = subjectList.Key,
                        SubjectIds = subjectList.Select(p => p.SubjectId).ToList()
                    });
                }
            }
        }

        var getTermSession = await TermDb.SelectOne(p =>
            p.Id == SessionVariables.TermId);
        // A missing term leaves the name blank rather than throwing.
        _title = $" Question Summary - {getTermSession?.TermName} Term";
        Functions.ShowLoader(false);
        _visible = true;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Runs after every render; `_grid` is null until the grid reference is assigned. Only the
        // teacher path fills `_allClasses`, so admin rows are not expanded.
        _grid?.ExpandRows(_allClasses);
    }

    private async Task LoadQuestionSummary(bool isObj)
    {
        Functions.ShowLoader(true);
        // The flag is sent as the text of the bool, for example "True".
        _questionSummary = await Client.HttpClientQueryGet<List<QuestionSummaryModel>>($"{isObj}",
            "Question",
            "QuestionSummary");
        // A null response becomes an empty list.
        if (_questionSummary is null)
            _questionSummary = new List<QuestionSummaryModel>();

        Functions.ShowLoader(false);
    }

    public class ClassSubjectQuestionViewModel
    {
        public ClassId ClassId { get; set; }
        public List<SubjectId> SubjectIds { get; set; } = new();
    }
}
