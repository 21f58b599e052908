/*
 * Lets a signed-in user pick a class and an optional arm, then fetches the current session and
 * term results from the server and shows any report in a PDF preview dialog. On start it sets role
 * flags and loads the license's sessions, terms, classes and arms from local storage. Setting
 * either selection property starts a search in the background. That search fills the result list,
 * then loads the matching local student records, then re-renders. A download looks up its result
 * by id in that list, so it relies on an earlier search.
 */
using AsyncAwaitBestPractices;
using Galrotro.UILibrary.Components.AAAComponent;
using Galrotro.UILibrary.Components.MiniComponent;
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using System.ComponentModel.Design;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using static CommonLibrary.Models.ApplicationRoles.Roles;

namespace Galrotro.UILibrary.Components.Pages.Result;
[Authorize]
[Route("/Result/ViewResults")]
public partial class ViewStudentResult
{
    [Inject] private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; }
    [Inject] private ILocalDataAccess<ClassArmsModel> ArmDb { get; set; }
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }
    [Inject] private IHttpClientService Client { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private DialogService DialogService { get; set; }

    List<ResultModel> _studentResultsList = [];
    List<SchoolSessionModel> _sessions = [];
    List<TermModel> _terms = [];
    List<SchoolClassesModel> _classList = [];
    List<ClassArmsModel> _armsList = [];
    List<StudentDetailsModel> _studentList = [];
    bool _isTeacher;
    bool _isClassTeacher;
    bool _viewAllStudent;
    RadzenDataGrid<ResultModel> studentGrid;
    bool _isGridLoading = false;
    /// <summary>
    /// The class-teacher flag needs the teacher role and a user id that differs from the admin id.
    /// The view-all flag needs the administrator or webmaster role. Both flags are only ever set to
    /// true here, never cleared.
    /// </summary>
    private void LoadClass()
    {
        if (SessionVariables.Roles().Contains(SchoolTeacher) &&
            SessionVariables.UserId != SessionVariables.AdminId)
        {
            _isClassTeacher = true;
        }

        if (SessionVariables.Roles().Any(p => p == SchoolAdministrator || p == Webmaster))
        {
            _viewAllStudent = true;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        LoadClass();

        // Each lookup is limited to the current license and capped at 5000 rows.
        _sessions = await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId, limit: 5000);
        _terms = await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId, limit: 5000);
        
        _classList = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId, limit: 5000);
        _armsList = await ArmDb.Select(p => p.LicenseId == SessionVariables.LicenseId, limit: 5000);
    }
    ClassId _selectedClass;
    ClassId SelectedClass
    {
        get => _selectedClass;
        set
        {
            _selectedClass = value;
            // The search runs without being awaited, and SafeFireAndForget keeps its exceptions
            // from reaching the setter. Assigning the same value again still sends a new request.
            SearchResult().SafeFireAndForget();
        }
    }
    ClassArmId _selectedArmId;
    ClassArmId SelectedArmId
    {
        get => _selectedArmId;
        set
        {
            _selectedArmId = value;
            SearchResult().SafeFireAndForget();
        }
    }
    private async Task SearchResult()
    {
        if (!SessionVariables.IsInternetAvailable)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Internet is required to check Result", AlertStyle = AlertStyle.Info });
            return;
        }
        _isGridLoading = true;
        // With no arm chosen, class 5 gives "5"; with arm 2 it gives "5/2". Either is appended
        // after the session and term ids in the request path.
        string tcc = SelectedArmId == default ? $"{SelectedClass}" :
            $"{SelectedClass}/{SelectedArmId}";
        var results = await Client.HttpClientQueryGet<List<ResultModel>>($"{SessionVariables.SessionId}/{SessionVariables.TermId}/{tcc}",
            controller: "Result", "GetResult");
        // A null response becomes an empty list, so the grid and the student query below still
        // work.
        _studentResultsList = results ?? [];
        
        // Keeps only students whose id appears among the results' student ids, so an empty result
        // list yields no students.
        _studentList = await StudentDb.Select(p => p.LicenseId == SessionVariables.LicenseId &&
        _studentResultsList.Select(a=> a.StudentId).Any(q=> q== p.Id), limit: 5000);

        _isGridLoading = false;
        // InvokeAsync is used because this method may resume outside the renderer's context after
        // being started fire-and-forget.
        await InvokeAsync(StateHasChanged);
    }

    async Task  DownloadResult(ResultId resultId)
    {
        Functions.ShowLoader(true);
        
        // If the id is not in the current result list, no download request is made.
        var result = _studentResultsList.FirstOrDefault(p => p.Id == resultId);
        if(result is not null)
        {
            // The export request is cancelled if it takes longer than twenty minutes.
            CancellationToken token = new CancellationTokenSource(TimeSpan.FromMinutes(20)).Token;
            var filename = await Client.ExporterGetToFile($"{result.SessionId}/{result.TermId}/{result.ClassId}/{result.StudentId}",
            controller: "ExportReport", "DownloadResult", ctl: token);
            // An empty or whitespace filename marks a failed download, and the loader is hidden
            // before returning.
            if (string.IsNullOrWhiteSpace(filename))
            {
                WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error Downloading Result" });
                Functions.ShowLoader(false);
                return;
            }
            Functions.ShowLoader(false);

            // Radzen passes this dictionary to the dialog component as parameters, so the key must
            // match the viewer's parameter name.
            var data = new Dictionary<string, object>() { { "Filename", filename } };
            var options = new DialogOptions()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "width: 80%; height: 90%"
            };
            await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf", data, options);
        }
    }
}
