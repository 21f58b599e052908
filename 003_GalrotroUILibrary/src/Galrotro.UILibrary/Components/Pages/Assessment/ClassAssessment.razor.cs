/*
 * Shows the current session and term's continuous-assessment scores for the students of a chosen
 * class who take a chosen subject, with one grid column for each assessment and a total. Choosing
 * a class or subject in the grid header reloads all three lists from the local stores through
 * Load, and nothing is listed until that happens. Scores are entered one student at a time in a
 * dialog, or come from an uploaded sheet whose server result is shown in a dialog. Any
 * SuccessfulActionModel message that reports success reloads the grid and starts
 * SynchroniseStudentAssessment in the background.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Galrotro.UILibrary.Components.AAAComponent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Assessment;

/// <summary>
/// The host of AddModifyStudentAssessmentDialog and CaExcelUploadDialog: the students of a class who take a subject, with their
/// scores; a student's scores are entered in the dialog, or the class's from a filled score sheet (a column RegistrationNumber
/// and one column an assessment, headed by its short name) that the server reads.
/// </summary>
[Authorize]
[Route("/Teacher/Assessment")]
public class ClassAssessment : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentSubjectModel> StudentSubjectDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<StudentAssessmentModel> StudentAssessmentDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<ContinuousAssessmentModel> AssessmentDb { get; set; } = null!;
    [Inject] private IClientServerSynchronise Sync { get; set; } = null!;
    [Inject] private IHttpClientService Client { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Both start empty. The upload button shows only once both are chosen, and Load filters every
    /// list by _classId.
    /// </summary>
    private ClassId _classId;
    private SubjectId _subjectId;
    /// <summary>
    /// The students of the class who take the subject, sorted by full name. These are the grid's
    /// rows and the basis of the # column.
    /// </summary>
    private List<StudentDetailsModel> _students = [];
    /// <summary>
    /// The class's score records for the current session and term; Scores searches them by student
    /// and subject.
    /// </summary>
    private List<StudentAssessmentModel> _scores = [];
    /// <summary>
    /// The license's assessments that apply to the class, ordered by Type. Each one gives one score
    /// column, in that order.
    /// </summary>
    private List<ContinuousAssessmentModel> _assessments = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Continuous Assessment");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenComponent<RadzenDataGrid<StudentDetailsModel>>(3);
            fieldset.AddComponentParameter(4, "AllowPaging", true);
            fieldset.AddComponentParameter(5, "PageSizeOptions", Functions.PageSizeOptions);
            fieldset.AddComponentParameter(6, "Data", _students);
            fieldset.AddComponentParameter(7, "ShowEmptyMessage", true);
            fieldset.AddComponentParameter(8, "EmptyText", "No records to display.");
            fieldset.AddAttribute(9, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<DatagridHeaderComponent>(10);
                header.AddComponentParameter(11, "ShowClass", true);
                header.AddComponentParameter(12, "ShowSubject", true);
                header.AddComponentParameter(13, "ViewAllStudent", true);
                header.AddComponentParameter(14, "ShowUpload", _classId != ClassId.Empty && _subjectId != SubjectId.Empty);
                header.AddComponentParameter(15, "UploadText", "Upload Score Sheet");
                header.AddComponentParameter(16, "UploadFileType", ".xlsx");
                header.AddComponentParameter(17, "Class", _classId);
                // Changing either selector stores the new value and reloads. The component
                // re-renders after the callback, so the grid shows the new lists.
                header.AddComponentParameter(18, "ClassChanged", EventCallback.Factory.Create<ClassId>(this, value => { _classId = value; return Load(); }));
                header.AddComponentParameter(19, "Subject", _subjectId);
                header.AddComponentParameter(20, "SubjectChanged", EventCallback.Factory.Create<SubjectId>(this, value => { _subjectId = value; return Load(); }));
                header.AddComponentParameter(21, "UploadFileChanged", EventCallback.Factory.Create<UploadChangeEventArgs>(this, Upload));
                header.CloseComponent();
            }));
            fieldset.AddAttribute(22, "Columns", (RenderFragment)(columns =>
            {
                // The number is the student's place in the whole sorted list, so it keeps counting
                // across grid pages. With ten rows a page, the first row of page two shows 11.
                Column(columns, 23, "#", s => _students.IndexOf(s) + 1);
                Column(columns, 24, "Fullname", s => s.Fullname());
                // Every assessment column uses sequence 25, and Column wraps each one in a region.
                // A student with no score for an assessment gets an empty cell.
                foreach (var assessment in _assessments)
                    Column(columns, 25, assessment.Type.ShortName(), s => Scores(s)?.FirstOrDefault(p => p.AssessmentId == assessment.Id)?.Score);
                // Total sums all of the student's scores for the subject. It is empty when the
                // student has no record for the subject, and 0 when the record lists no
                // assessments.
                Column(columns, 26, "Total", s => Scores(s)?.Sum(p => p.Score));
                columns.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(27);
                columns.AddComponentParameter(28, "Width", "80px");
                columns.AddComponentParameter(29, "Template", (RenderFragment<StudentDetailsModel>)(s => cell =>
                {
                    cell.OpenComponent<RadzenButton>(30);
                    cell.AddComponentParameter(31, "Icon", "edit");
                    cell.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnterScores(s.Id)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region at the caller's sequence lets several columns reuse the inner numbers 0 to 2. The
    /// template writes whatever the selector returns, and a null shows as nothing.
    /// </summary>
    private static void Column(RenderTreeBuilder builder, int sequence, string title, Func<StudentDetailsModel, object?> value)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDataGridColumn<StudentDetailsModel>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Template", (RenderFragment<StudentDetailsModel>)(s => cell => cell.AddContent(0, value(s))));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Goes from the student to the score record, then to the entry for the chosen subject, then to
    /// its assessment list. It returns null at any missing step.
    /// </summary>
    private List<AssessmentCaPost>? Scores(StudentDetailsModel student)
        => _scores.FirstOrDefault(p => p.StudentId == student.Id)?.SubjectsAssessment.FirstOrDefault(p => p.SubjectId == _subjectId)?.Assessments;

    protected override async Task OnInitializedAsync()
    {
        // Assessment definitions are synchronised before the listener is set up, and no list is
        // loaded here.
        await Sync.SynchroniseAssessment();
        // The guard stops a second registration, and Dispose unregisters the page.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
        {
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, async (_, m) =>
            {
                if (!m.IsActionSuccessful)
                    return;
                // The student-assessment sync is started without waiting for it, while the grid
                // reloads from the local store at once.
                Sync.SynchroniseStudentAssessment().SafeFireAndForget();
                await Load();
                await InvokeAsync(StateHasChanged);
            });
        }
    }

    private async Task Load()
    {
        // A student takes the subject when that student's subject record for this class, session
        // and term lists the subject.
        var takers = (await StudentSubjectDb.Select(p => p.ClassId == _classId && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId))
            .Where(p => p.SubjectList.Contains(_subjectId)).Select(p => p.StudentId).ToList();
        // Only students whose current class is the chosen class are kept, even if another
        // student's subject record names this class.
        _students = [.. (await StudentDb.Select(p => p.CurrentClassId == _classId)).Where(p => takers.Contains(p.Id)).OrderBy(p => p.Fullname())];
        _scores = await StudentAssessmentDb.Select(p => p.ClassId == _classId && p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);
        _assessments = [.. (await AssessmentDb.Select(p => p.LicenseId == SessionVariables.LicenseId)).Where(p => p.AffectedClasses.Contains(_classId)).OrderBy(p => p.Type)];
    }

    private Task EnterScores(StudentId id)
        => DialogService.OpenAsync<AddModifyStudentAssessmentDialog>("Student Assessment", new Dictionary<string, object> { { "Id", id }, { "SubjectId", _subjectId } },
            new DialogOptions { Resizable = false, Draggable = false, CloseDialogOnEsc = true, ShowClose = true, ShowTitle = true });

    private async Task Upload(UploadChangeEventArgs args)
    {
        // Only the first chosen file is read.
        if (args.Files.FirstOrDefault() is not { } file)
            return;

        Functions.ShowLoader();
        CaUploadResponseDto? response = null;
        try
        {
            using var sheet = new MemoryStream();
            // The read is capped at 10 * 1024 * 1024 = 10,485,760 bytes. A larger file throws, and
            // the catch below turns that into the same alert as an unreadable sheet.
            await file.OpenReadStream(10 * 1024 * 1024).CopyToAsync(sheet);
            // The whole sheet is sent to the server as bytes, with the class and subject ids in
            // the UploadCa path.
            response = await Client.HttpClientQuery<CaUploadResponseDto>(sheet.ToArray(), "Assessment", $"UploadCa/{_classId}/{_subjectId}", CancellationToken.None);
        }
        catch (Exception)
        {
            response = null;
        }
        finally
        {
            // The loader is hidden whether the upload succeeded or threw.
            Functions.ShowLoader(false);
        }
        // A response that names no assessment counts as a failure, as does any exception.
        if (response is null || response.UploadedAssessment.Count == 0)
        {
            Functions.DisplayAlert("The score sheet could not be read: a column RegistrationNumber and one column an assessment are expected");
            return;
        }

        // The server's parsed response is handed to CaExcelUploadDialog to show.
        await DialogService.OpenAsync<CaExcelUploadDialog>("Score Sheet", new Dictionary<string, object> { { "Response", response } },
            new DialogOptions { Resizable = true, Draggable = true, ShowClose = true, ShowTitle = true, Style = "width: 80%" });
    }
}
