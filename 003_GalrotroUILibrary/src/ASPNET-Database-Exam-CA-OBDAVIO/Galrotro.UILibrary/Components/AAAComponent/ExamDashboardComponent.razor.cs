using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.UILibrary.Components.Pages.Examination;

using CommonLibrary.Models;
using CommonLibrary.Processor;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Radzen;
using Radzen.Blazor;

using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.AAAComponent;
#pragma warning disable
[Authorize]
public partial class ExamDashboardComponent
{
    [Inject] private ILocalDataAccess<SchoolSessionModel> SessionDb { get; set; }
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; }
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; }
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; }
    [Inject] private ILocalDataAccess<TeachersSubjectModel> TeacherSubjectDb { get; set; }
    [Inject] private ILocalDataAccess<ModerateExamModel> ExamModerateDb { get; set; }
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; }
    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; }
    [Inject] private ILocalDataAccess<ModerationTeamModel> ModeratorTeamDb { get; set; }
    [Inject] private ILocalDataAccess<ObjectiveQuestionModerationModel> ModerateQuestionDb { get; set; }
    [Inject] private ILocalDataAccess<EncryptExaminationModel> EncryptExamDb { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private TooltipService TooltipService { get; set; }
    [Inject] private IHttpClientService Client { get; set; }
    [Inject] private IClientServerSynchronization Sync { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }

    private ModerationTeamModel _moderatorSubject;
    private List<ApplicationRoles.Roles> _roles = new();
    private List<ModerateExamModel> _termExamination = new();
    private List<EncryptExaminationModel> _encryptExamList = new();
    private int _dataListPageSize = 1;
    private List<SchoolClassesModel> _allClasses = new();
    private List<SubjectModel> _allSubjects = new();
    private string _encryptExamPassword = string.Empty;
    private List<SchoolSessionModel> _sessionList = new();
    private List<TermModel> _termList = new();

    [Parameter] public bool IsModerator { get; set; }
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public bool ShowExamination { get; set; } = false;
    #region Overrides

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Examination Dashboard");
        builder.AddComponentParameter(2, "class", "align-content-start rz-align-items-start");
        builder.AddComponentParameter(3, "Visible", IsVisible);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(fieldset =>
        {
            if (_roles.Contains(ApplicationRoles.Roles.CreateExamination) && !IsModerator && !ShowExamination)
            {
                fieldset.OpenComponent<RadzenRow>(5);
                fieldset.AddComponentParameter(6, "class", "mb-3");
                fieldset.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(8);
                    row.AddComponentParameter(9, "Size", (int?)6);
                    row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenSplitButton>(11);
                        column.AddComponentParameter(12, "Click",
                            EventCallback.Factory.Create<RadzenSplitButtonItem>(this, CreateNewCaExam));
                        column.AddComponentParameter(13, "AlwaysOpenPopup", true);
                        column.AddComponentParameter(14, "Text", "Creat C.A / Exam");
                        column.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Primary);
                        column.AddComponentParameter(16, "Icon", "add_circle");
                        column.AddComponentParameter(17, "DropDownIcon", "arrow_drop_down_circle");
                        column.AddAttribute(18, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<RadzenSplitButtonItem>(19);
                            items.AddComponentParameter(20, "Text", "Create C.A");
                            items.AddComponentParameter(21, "Value", "create_ca");
                            items.CloseComponent();
                            items.OpenComponent<RadzenSplitButtonItem>(23);
                            items.AddComponentParameter(24, "Text", "Create Exam");
                            items.AddComponentParameter(25, "Value", "create_exam");
                            items.CloseComponent();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                fieldset.CloseComponent();
            }

            if (_termExamination.Count <= 0)
            {
                fieldset.OpenComponent<RadzenRow>(26);
                fieldset.AddComponentParameter(27, "RowGap", "0.2rem");
                fieldset.AddComponentParameter(28, "class", "alert-info h3 text-center");
                fieldset.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
                {
                    row.AddMarkupContent(30, "No Examination has been ");
                    row.AddContent(31, IsModerator ? "push yet" : ShowExamination ? "Set" : "Created");
                }));
                fieldset.CloseComponent();
                return;
            }

            fieldset.AddMarkupContent(32, "<hr>");
            fieldset.OpenComponent<RadzenPanel>(33);
            fieldset.AddComponentParameter(34, "AllowCollapse", false);
            fieldset.AddComponentParameter(35, "Class", "rz-my-2 rz-mx-auto rz-align-left");
            fieldset.AddAttribute(36, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenText>(37);
                header.AddComponentParameter(38, "TextStyle", TextStyle.H6);
                header.AddComponentParameter(39, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                header.AddAttribute(40, "ChildContent", (RenderFragment)(title =>
                {
                    title.OpenComponent<RadzenIcon>(41);
                    title.AddComponentParameter(42, "Icon", "quiz");
                    title.AddComponentParameter(43, "class", "rz-mr-1");
                    title.CloseComponent();
                    title.AddContent(44, " ");
                    title.AddMarkupContent(45, "<b>Examinations</b>");
                }));
                header.CloseComponent();
            }));
            fieldset.AddAttribute(46, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<RadzenDataList<ModerateExamModel>>(47);
                panel.AddComponentParameter(48, "PageSize", _dataListPageSize);
                panel.AddComponentParameter(49, "AllowPaging", true);
                panel.AddComponentParameter(50, "ShowPagingSummary", true);
                panel.AddComponentParameter(51, "Data", _termExamination);
                panel.AddComponentParameter(52, "WrapItems", true);
                panel.AddComponentParameter(53, "PageSizeOptions", Functions.PageSizeOptions);
                panel.AddComponentParameter(54, "class", "rz-mt-4");
                panel.AddComponentParameter(55, "Template",
                    (RenderFragment<ModerateExamModel>)(exam => item => BuildExamTemplate(item, exam)));
                panel.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion
    protected override async Task OnInitializedAsync()
    {
        await SetUp();
    }

    private async Task SetUp()
    {
        string extra = "Type = 1, Type = 2";

        if (IsModerator)
        {
            string? user = SessionVariables.DataToken!.UserId?.Replace("'", "''");
            var subjects = (await TeacherSubjectDb.ReadTableAsync($"TeacherId = '{user}'")).ToList();
            var classes = (await ClassDb.ReadTableAsync())!.ToList();
            var moderatorRequests = new List<string>();
            foreach (var sub in subjects)
            {
                foreach (var @class in (await UIApplicationLayer.Processors.EnumerableExtensions.GetByPropertiesWithAsync(classes, "ClassId", sub.ClassId)).ToList())
                {
                    string moderatorRequest = $"CreatedBy = '{EscapeSqlLiteral(sub.TeacherId)}' AND ClassId = '{EscapeSqlLiteral(@class.ClassId)}' AND SubjectId = '{EscapeSqlLiteral(sub.SubjectId)}'";
                    if (extra.Contains(moderatorRequest) == false && string.IsNullOrWhiteSpace(moderatorRequest) == false)
                        moderatorRequests.Add(moderatorRequest);
                }
            }
            UIApplicationLayer.Processors.EnumerableExtensions.Each(moderatorRequests, data => { extra = extra.Insert(0, $"{data} OR "); });
        }

        var term = (await UIApplicationLayer.Processors.EnumerableExtensions.ReadDataWith((IEnumerable<TermModel>)await TermDb.ReadTableAsync(), x => x.IsCurrentTerm)).FirstOrDefault(new TermModel());

        _termExamination = (await ExamModerateDb.ReadTableAsync($"TermId = {term.TermId} AND SessionId = {term.SessionId} AND ({extra})")).ToList();
        _encryptExamList = (await EncryptExamDb.ReadTableAsync($"TermId = {term.TermId} AND SessionId = {term.SessionId} AND ({extra})")).ToList();
        foreach (ModerateExamModel model in _termExamination)
        {
            _allClasses = (await ClassDb.ReadTableAsync(id: model.ClassId)).ToList();
            _allSubjects = (await SubjectDb.ReadTableAsync(id: model.SubjectId)).ToList();

            if (IsModerator == false)
            {
                continue;
            }

            var teacherSubjects = (await TeacherSubjectDb.ReadTableAsync(
                $"TeacherId = '{SessionVariables.DataToken!.UserId?.Replace("'", "''")}' " +
                $"AND ClassId = '{EscapeSqlLiteral(model.ClassId)}' AND SubjectId = '{EscapeSqlLiteral(model.SubjectId)}'")).FirstOrDefault();

            if(teacherSubjects != null)
            {
                model.CreatedBy = $"{teacherSubjects.TeacherId}";
            }
            if (model.EncryptExam == false) continue;

            if (string.IsNullOrWhiteSpace(model.EncryptedExamPw))
                continue;

            string? result = await ModeratorTeamDb.ExecuteQuery($"SELECT EncryptCode FROM tblModerators " +
                $"WHERE EncryptCode = '{model.EncryptedExamPw.Replace("'", "''")}'");
            if (string.IsNullOrWhiteSpace(result) == false)
                model.EncryptedExamPw =  result;
        }
    }

    private async Task SetExamination(ExamId examId, bool changePassword)
    {
        var response = await DialogService.OpenAsync<EncryptExaminationPopupComponent>(
            "Encrypt Examination",
            new() 
            {
               { "ExamId", examId }, 
               { "DisableExam", changePassword }
            },
            new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "width: 40%; height: auto"

            } );

        if(response != null && response is SuccessfulActionModel w )
            if (w.IsActionSuccessful)
            {
                await SetUp();

                StateHasChanged();
    
            }

    }


    #region View
    private async Task CreateNewCaExam(RadzenSplitButtonItem? obj)
    {
        if (obj == null)
            return;

        switch (obj.Value)
        {
            case "create_ca":
                await AddExamination(ExamId.Empty, MainExamModel.ExaminationTypeEnum.CaExamination);
                break;

            case "create_exam":
                await AddExamination(ExamId.Empty, MainExamModel.ExaminationTypeEnum.Examination);
                break;
        }

    }

    private async Task AddQuestion(RadzenSplitButtonItem splitButton, ExamId examId)
    {

        int caQuestions = await TheoryQuestionDb.ExecuteQuery<int>("SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTheoryQuestions WHERE ExamId = '" +
            EscapeSqlLiteral(examId) + "') THEN 1 ELSE 0 END");
        switch (splitButton.Value)
        {
            case "single":
                await DialogService.OpenAsync<QuestionSingleGenerateBulkDataComponent>("Add Manual Question",
                    new() {
                        { "ExamId", $"{examId}" },
                        { "Sync", $"{Sync}" }
                    },
                    new DialogOptions()
                    {
                        Resizable = false,
                        Draggable = true,
                        CloseDialogOnEsc = true,
                        CloseDialogOnOverlayClick = false,
                        ShowClose = true,
                        ShowTitle = true,
                        Style = "max-width: 80%; max-height:90%"
                    });
                break;
            case "bulk":

                if (caQuestions > 0)
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                        WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                        {
                            Message = "You can not use the attached format for *C.A* questions. " +
                                $"Try [Manual Question Generation]"
                        });

                    return;
                }

                await DialogService.OpenAsync<QuestionSingleGenerateBulkDataComponent>(
                    splitButton.Text ?? "Add Bulk Question Via Excel",
                    new() {
                        {"ExamId", $"{examId}"},
                        {"Sync", $"{Sync}"},
                        {"IsBulk", true}},
                    new()
                    {
                        Resizable = false,
                        Draggable = true,
                        CloseDialogOnEsc = true,
                        CloseDialogOnOverlayClick = false,
                        ShowClose = true,
                        ShowTitle = true,
                        Style = $"max-width: 50%; max-height:80%"
                    });
                break;

            case "theory_question":
                if (caQuestions > 0)
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                        WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                        {
                            Message = "You can not use the attached format for *C.A* questions. " +
                                $"Try [Manual Question Generation]"
                        });

                    return;
                }

                await DialogService.OpenAsync<TheoryQuestionPopupComponent>("Add Theoretical Questions",
                    new()
                    {
                        { "ExamId", $"{examId}" },
                        { "Sync", $"{Sync}" }
                    },
                    new()
                    {
                        Resizable = false,
                        Draggable = true,
                        CloseDialogOnEsc = true,
                        CloseDialogOnOverlayClick = false,
                        ShowClose = true,
                        ShowTitle = true,
                        Style = $"max-width: 80%; max-height: 90%"
                    });

                break;
            case "view_quest":

                if(caQuestions > 0)
                {
                    await DialogService.OpenAsync<TheoryQuestionViewComponent>("View Uploaded Questions",
                        new()
                        {
                            {"ExamId", $"{examId}"},
                            {"Sync", $"{Sync}"},
                            {"DeleteQuestion", true}},
                        new()
                        {
                            Resizable = false,
                            Draggable = true,
                            CloseDialogOnEsc = true,
                            CloseDialogOnOverlayClick = false,
                            ShowClose = true,
                            ShowTitle = true,
                            Style = $"max-width: 80%; max-height:90%"
                        });

                    break;

                }

                await DialogService.OpenAsync<ViewUploadedQuestionsComponent>("View Uploaded Question",
                    new()
                    {
                        { "ExamId", $"{examId}" },
                        { "RemoveAll", false }
                    },
                    new()
                    {
                        Resizable = false,
                        Draggable = true,
                        CloseDialogOnEsc = true,
                        CloseDialogOnOverlayClick = false,
                        ShowClose = true,
                        ShowTitle = true,
                        Style = $"max-width: 80%; max-height:90%"
                    });

                break;
        }
    }

    private async Task ExportMainExam(RadzenSplitButtonItem splitButton, ExamId examId)
    {
        string? generatedFile;
        int objective = 0;
        switch (splitButton.Value)
        {
            case "download_ques":
                objective = await QuestionDb.ExecuteQuery<int>("SELECT CASE WHEN EXISTS (SELECT 1 FROM tblQuestions WHERE ExamId = '" +
                    EscapeSqlLiteral(examId) + "') THEN 1 ELSE 0 END");
                if (objective <= 0)
                {
                    objective = await TheoryQuestionDb.ExecuteQuery<int>("SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTheoryQuestions WHERE ExamId = '" +
                        EscapeSqlLiteral(examId) + "') THEN 1 ELSE 0 END");
                }
                generatedFile = await Client.ExporterGetToFile($"{examId}", "ExportMainExamQuestion",
                    $"{(objective > 0 ? "Objective" : "Theory")}Questions");
                if (string.IsNullOrWhiteSpace(generatedFile))
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                        WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                        {
                            Message = $"Error Exporting {(objective > 0 ? "Objective" : "Theory")} Questions"
                        });

                    return;
                }

                break;
            case "questions":
                objective = await QuestionDb.ExecuteQuery<int>("SELECT CASE WHEN EXISTS (SELECT 1 FROM tblQuestions WHERE ExamId = '" +
                    EscapeSqlLiteral(examId) + "') THEN 1 ELSE 0 END");
                generatedFile = await Client.ExporterGetToFile($"{examId}", "ExportMainExam", 
                        $"{(objective > 0 ? "Objective" : "Theory")}Exam");

                if (string.IsNullOrWhiteSpace(generatedFile))
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                        WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                        {
                            Message = "Error Exporting Exam Questions"
                        });

                    return;
                }

                break;
            default:
                generatedFile = await Client.ExporterGetToFile($"{examId}", "ExportMainExam", "FillAbleExam");

                if (string.IsNullOrWhiteSpace(generatedFile))
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                        WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                        {
                            Message = "Error Exporting Exam File"
                        });

                    return;
                }

                break;
        }

        Functions.ShowLoader(false);

        string fileLocation = generatedFile;
        await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
            parameters: new Dictionary<string, object>() { { "Filename", fileLocation }, { "IsLocal", true } },
            options: new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "width: 80%; height: 90%"
            });

    }

    private async Task ViewExamination(RadzenSplitButtonItem splitButton, ExamId examId)
    {
        Functions.ShowLoader(true);

        string? result = splitButton.Value switch
        {
            "objective" => await Client.ExporterGetToFile($"{examId}", "ExporterExaminationResult", "Objective"),
            "theory" => await Client.ExporterGetToFile($"{examId}", "ExporterExaminationResult", "Theory"),

            _ => string.Empty
        };

        if (string.IsNullOrWhiteSpace(result))
        {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                {
                    Message = "There was an error exporting Retrieving Exam Result... If the problem persist contact the admin"
                });

            Functions.ShowLoader(false);
            return;
        }

        Functions.ShowLoader(false);
        await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
            new() { { "Filename", result }, { "IsLocal", true } },
            new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "width: 80%; height: 90%"
            });



    }

    private async Task DownloadExamResult(ExamId examId)
    {
        Functions.ShowLoader(true);
        CancellationToken token = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;
        var result = await Client.ExporterGetToFile($"{examId}", "ExportExam", "ExamSummary", token);

        if (string.IsNullOrWhiteSpace(result))
        {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send(CommunityToolkit.Mvvm.Messaging.
                WeakReferenceMessenger.Default, new CommonLibrary.Models.Notification.AlertDisplayModel()
                {
                    Message = "Error Downloading Examination Result Summary"
                });

            Functions.ShowLoader(false);
            return;
        }

        Functions.ShowLoader(false);
        await DialogService.OpenAsync<PdfViewerComponent>("Preview Pdf",
            new() { { "Filename", result }, { "IsLocal", true } },
            new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "width: 80%; height: 90%"
            });

    }


    private void ShowTooltip(ElementReference elementReference, string text) => TooltipService.Open(elementReference, text, new TooltipOptions());

    private void ShowDeleteExamTooltip(ElementReference args) => ShowTooltip(args, "Delete Exam");

    private void ShowChangePasswordTooltip(ElementReference args) => ShowTooltip(args, "Change Password");

    private void ShowDownloadExamResultTooltip(ElementReference args) => ShowTooltip(args, "Download Exam Result");

    private void ShowDownloadResultTooltip(ElementReference args) => ShowTooltip(args, "Download Exam Result");

    private void ShowSendForCorrectionTooltip(ElementReference args) => ShowTooltip(args, "Send for Correction");

    #endregion



    #region Helper
    private async Task AddExamination(ExamId id, MainExamModel.ExaminationTypeEnum type)
    {

        await DialogService.OpenAsync<CreateExaminationDialog>($"{(id != ExamId.Empty ? "Modify" : "Create")} {type.Description()}",
            new() { { "ExamId", id }, { "ExamType", type } },
            new DialogOptions()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = true,
                ShowClose = true,
                ShowTitle = true,
                Style = "max-width: 60%; max-height: 80%"
            });



    }



    private static string EscapeSqlLiteral(object? value) => $"{value}".Replace("'", "''");

    #endregion

    #region Modifier

    private async Task PushExamination(ExamId id)
    {
        var examination = (await ExamModerateDb.ReadTableAsync(id: id)).FirstOrDefault();
        if (examination == null)
            return;

        var response = await DialogService.OpenAsync<PublishExamPopupComponent>($"Publish [ {examination} ]",
            new()
            {
                { "ExamId", examination.MainExamId }
            },
            new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "max-width: 50%; max-height: 70%"
            });

        await SetUp();

        StateHasChanged();

    }

    private async Task ClearExamQns(ExamId examId, bool objective)
    {
        if (objective)
        {
            if (await DialogService.ConfirmAsync("Are you sure you want clear all objective question attached to this examination") == true)
            {
                await ExamModerateDb.PostRequestToServer(CommonLibrary.Processor.ModifyProcessor.Set(),
                    "TruncateSubTableWithMainIdentityAsync", 
                    "tblExamModerate", "tblQuestions", string.Empty, string.Empty);
            }
        }
        else
        {
            if (await DialogService.ConfirmAsync("Are you sure you want to clear all theory question attached to this exam?") == true)
            {
                await ExamModerateDb.PostRequestToServer(CommonLibrary.Processor.ModifyProcessor.Set(), 
                    "TruncateSubTableWithMainIdentityAsync", 
                    "tblExamModerate", 
                    "tblTheoryQuestions", string.Empty, string.Empty);
            }

        }
    }


    private async Task DeleteExam(ExamId id)
    {
        if (await DialogService.ConfirmAsync("Are you sure you want to delete this Examination") != true)
            return;

        await ExamModerateDb.PostRequestToServer(CommonLibrary.Processor.ModifyProcessor.Set(), 
            "DeleteAllExamWithMainIdentityAsync", 
            "tblExamModerate", 
            "tblQuestions", "tblExamModerate", id.ToString());

        await SetUp();
        StateHasChanged();
    }
    private async Task DeleteMainExam(ExamId id)
    {
        if (await DialogService.ConfirmAsync("Are you sure you want to delete this Examination") != true)
            return;

        await ExamModerateDb.PostRequestToServer(CommonLibrary.Processor.ModifyProcessor.Set(),
            "DeleteAllTableWithMainIdentityAsync",
            "tblExamModerate",
            "*", ":tblExamModerate", id.ToString());

        await SetUp();
        StateHasChanged();
    }
    #endregion

    #region send for correction (dates)

    private async Task SendExamForCorrection(ExamId examId)
    {
        var response = await DialogService.OpenAsync<ExamDateTimePopupComponent>(
            "Exam Schedule",
            new()
            {
                { "ExamId", examId }
            },
            new()
            {
                Resizable = false,
                Draggable = true,
                CloseDialogOnEsc = false,
                CloseDialogOnOverlayClick = false,
                ShowClose = true,
                ShowTitle = true,
                Style = "max-width: 40%; max-height: 70%"
            });

        if (response != null && response is SuccessfulActionModel result)
        {
            if (result.IsActionSuccessful)
            {
                await SetUp();
                DialogService.Close();
                StateHasChanged();
            }
        }


    }






    #endregion

    private async void OnActionCompleted(object a, CommonLibrary.Models.SuccessfulActionModel w)
    {
        if (w.IsActionSuccessful)
        {
            await SetUp();
            DialogService.Close();
            StateHasChanged();
        }
    }
}
