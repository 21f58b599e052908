/*
 * Lets a user pick a class, then a student, then an exam, and shows that student's exam questions
 * and answers. On start it reads the browser size, loads the classes and subjects for the current
 * license, and builds the class list the user may see. Setting Class loads that class's students
 * in the background. StudentChanged fetches exam summaries over HTTP, and ExaminationChanged
 * fetches the question details for the selected exam and student. After each render, the
 * ProcessMath script runs when any shown text holds a math marker.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Processors;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using Task = System.Threading.Tasks.Task;

namespace Galrotro.UILibrary.Components.Pages.Examination
{
    [Authorize]
    public partial class QueryStudentExam
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }
        [Inject] private UserLocalData SessionVariables { get; set; }
        [Inject] private IHttpClientService Client { get; set; }
        [Inject] private ILocalDataAccess<ClassTeacherModel> ClassTeacherDb { get; set; }
        [Inject] private ILocalDataAccess<TeachersSubjectModel> TeacherSubjectDb { get; set; }
        [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
        [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
        [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }

        private List<SchoolClassesModel> _allClasses = [];
        private List<SubjectModel> _allSubjects = [];
        private List<SchoolClassesModel> _displayClasses = [];
        private List<StudentDetailsModel> _classStudents = [];
        private List<ExaminationModel> _studentExaminations = [];
        private List<StudentExaminationDisplayDto> _studentExam = [];
        
        private ClassId _classId;
        
        /// <summary>
        /// Setting the class starts LoadStudent without awaiting it, so the setter returns before
        /// the student list is filled; LoadStudent re-renders when it finishes.
        /// </summary>
        private ClassId Class
        {
            get => _classId;
            set { _classId = value; LoadStudent().SafeFireAndForget(); }
        }

        private StudentId _selectedStudentId;

        private ExamId _selectedExaminationId;

        private bool _wrap;

        protected override async Task OnInitializedAsync()
        {
            var browserSize = await GetRf.GetBrowserSize(JsRuntime);

            // Extra small and small screens turn on _wrap; every other size leaves it false.
            if (browserSize is BrowserSizeEnum.ExtraSmall or BrowserSizeEnum.Small)
                _wrap = true;
            
            // LoadClasses filters _allClasses, so these license-limited lists must be loaded
            // before it runs.
            _allClasses = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

            _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

            await LoadClasses();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // DependentQuestion may be null, which counts as no marker; any other field holding
            // the marker on any row triggers the script.
            if(_studentExam.Exists(p=> p.Question.Contains("[math]") || (p.DependentQuestion?.Contains("[math]") ?? false) || p.Answer.Contains("[math]") ||p.StudentAnswer.Contains("[math]")))
                await JsRuntime.InvokeVoidAsync("ProcessMath");
        }
        
        private async Task LoadClasses()
        {
            var allClasses = new List<SchoolClassesModel>();
            
            // for class teacher
            var classTeacher = await ClassTeacherDb.SelectOne(p => p.TeacherId == SessionVariables.UserId);
            
            if (classTeacher != null)
            {
                // The class-teacher assignment adds at most one class, and only if that class
                // belongs to the license.
                var foundClass = _allClasses.FirstOrDefault(p => p.Id == classTeacher.ClassId);
                if (foundClass != null)
                    allClasses.Add(foundClass);
            }

            //for subject teacher
            var teacherSubject = await TeacherSubjectDb.SelectOne(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId && p.TeacherId == SessionVariables.UserId);

            if (teacherSubject != null)
            {
                // A subject teacher gets every licensed class that any subject entry for the
                // current session and term points to.
                allClasses.AddRange(_allClasses.Where(p=> teacherSubject.Subjects.Any(q=> q.ClassId == p.Id)));
            }

            // The ViewStudentResult role replaces both results with all licensed classes.
            if (SessionVariables.Roles().Contains(ApplicationRoles.Roles.ViewStudentResult))
                allClasses = _allClasses;
            
            _displayClasses.Clear();
            // Classes are deduplicated by Id, so a class teacher who also teaches a subject in
            // that class sees it once, and the list is then sorted by name.
            _displayClasses = allClasses.DistinctBy(p => p.Id).OrderBy(p => p.ClassName).ToList();
        }
        
        private async Task LoadStudent()
        {
            // An empty class id skips the lookup and keeps the previous student list.
            if (_classId == ClassId.Empty)
                return;


            _classStudents = await StudentDb.Select(p => p.CurrentClassId == Class);
            
            // InvokeAsync is used because this method runs fire-and-forget from the property
            // setter.
            await InvokeAsync(StateHasChanged);
        }

        private async Task StudentChanged()
        {
            if (_selectedStudentId == StudentId.Empty)
                return;

            Functions.ShowLoader(true);

            //Cancel any task more than ten minutes
            var cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;

            // The route is session/term/class/student, and the result replaces any earlier
            // summaries.
            var data = await Client.HttpClientQueryGet<List<ExaminationModel>>(
                $"{SessionVariables.SessionId}/{SessionVariables.TermId}/{_classId}/{_selectedStudentId}",
                "Examination",
                "GetStudentExaminationsSummary", cancellationToken);

            _studentExaminations = data;

            Functions.ShowLoader(false);
            
            await InvokeAsync(StateHasChanged);
        }
        
        private async Task ExaminationChanged()
        {
            if (_selectedExaminationId == ExamId.Empty)
                return;

            Functions.ShowLoader(true);

            //Cancel any task more than ten minutes
            var cancellationToken = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;

            // The route pairs the selected exam with the currently selected student.
            var data = await Client.HttpClientQueryGet<List<StudentExaminationDisplayDto>>(
                $"{_selectedExaminationId}/{_selectedStudentId}",
                "Examination",
                "GetStudentExaminations", cancellationToken);

            // Replacing this list lets the next render's OnAfterRenderAsync check the new rows for
            // math markers.
            _studentExam = data;

            Functions.ShowLoader(false);
            
            await InvokeAsync(StateHasChanged);
        }

    }
}
