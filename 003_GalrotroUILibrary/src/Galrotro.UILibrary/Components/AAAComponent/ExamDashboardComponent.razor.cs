/*
 * Renders an examination dashboard that lists the current examinations and lets users create,
 * export and preview them. BuildRenderTree writes the markup by hand: the Radzen fieldset, an
 * optional create button, and either an empty-state message or a paged data list over
 * _termExamination. The export and view handlers call Client.ExporterGetToFile, report a blank
 * result through WeakReferenceMessenger, and otherwise open the returned file in a
 * PdfViewerComponent dialog. OnActionCompleted reloads the data through SetUp and closes the open
 * dialog, but only after a successful action.
 */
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
    /// <summary>
    /// Local data stores, one for each model type, injected by the framework.
    /// </summary>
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
    /// <summary>
    /// Opens the create and PDF-preview dialogs, and is closed by OnActionCompleted once an action
    /// succeeds.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private TooltipService TooltipService { get; set; }
    /// <summary>
    /// Produces the export files; each exporting method treats a blank return as failure.
    /// </summary>
    [Inject] private IHttpClientService Client { get; set; }
    [Inject] private IClientServerSynchronization Sync { get; set; }
    [Inject] private UserLocalData SessionVariables { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }

    private ModerationTeamModel _moderatorSubject;
    /// <summary>
    /// Roles of the current user; the create button renders only when this list holds
    /// CreateExamination.
    /// </summary>
    private List<ApplicationRoles.Roles> _roles = new();
    /// <summary>
    /// Examinations shown in the data list; the list's emptiness picks the empty-state view, and
    /// ExportMainExam looks exams up here by id.
    /// </summary>
    private List<ModerateExamModel> _termExamination = new();
    private List<EncryptExaminationModel> _encryptExamList = new();
    /// <summary>
    /// Initial page size handed to the data list, so it starts with one examination per page.
    /// </summary>
    private int _dataListPageSize = 1;
    private List<SchoolClassesModel> _allClasses = new();
    private List<SubjectModel> _allSubjects = new();
    private string _encryptExamPassword = string.Empty;
    private List<SchoolSessionModel> _sessionList = new();
    private List<TermModel> _termList = new();

    /// <summary>
    /// When true, the create button is hidden and the empty message ends in "push yet", which takes
    /// precedence over ShowExamination.
    /// </summary>
    [Parameter] public bool IsModerator { get; set; }
    [Parameter] public bool IsVisible { get; set; }
    /// <summary>
    /// When true and IsModerator is false, the create button is hidden and the empty message ends
    /// in "Set".
    /// </summary>
    [Parameter] public bool ShowExamination { get; set; } = false;
    #region Overrides

    /// <summary>
    /// Builds the render tree by hand, with literal sequence numbers so the renderer can match
    /// frames between renders; keep each number fixed and unique in its builder when editing the
    /// layout. The fieldset is always emitted, and its Visible parameter follows IsVisible.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Examination Dashboard");
        builder.AddComponentParameter(2, "class", "align-content-start rz-align-items-start");
        builder.AddComponentParameter(3, "Visible", IsVisible);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(fieldset =>
        {
            // The create button needs all three conditions: the CreateExamination role, not a
            // moderator, and not ShowExamination.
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
                        // A split button whose item values "create_ca" and "create_exam" are the
                        // strings that CreateNewCaExam switches on; renaming one breaks the other.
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

            // With no examinations, only the message is rendered, after the create button if that
            // was emitted.
            if (_termExamination.Count <= 0)
            {
                fieldset.OpenComponent<RadzenRow>(26);
                fieldset.AddComponentParameter(27, "RowGap", "0.2rem");
                fieldset.AddComponentParameter(28, "class", "alert-info h3 text-center");
                fieldset.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
                {
                    row.AddMarkupContent(30, "No Examination has been ");
                    // Completes the message; for example, IsModerator false and ShowExamination
                    // false gives "No Examination has been Created".
                    row.AddContent(31, IsModerator ? "push yet" : ShowExamination ? "Set" : "Created");
                }));
                fieldset.CloseComponent();
                // Leaves the fragment early so the panel and data list are not built for an empty
                // list.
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
                // Paged list over _termExamination; the user picks other page sizes from
                // Functions.PageSizeOptions.
                panel.OpenComponent<RadzenDataList<ModerateExamModel>>(47);
                panel.AddComponentParameter(48, "PageSize", _dataListPageSize);
                panel.AddComponentParameter(49, "AllowPaging", true);
                panel.AddComponentParameter(50, "ShowPagingSummary", true);
                panel.AddComponentParameter(51, "Data", _termExamination);
                panel.AddComponentParameter(52, "WrapItems", true);
                panel.AddComponentParameter(53, "PageSizeOptions", Functions.PageSizeOptions);
                panel.AddComponentParameter(54, "class", "rz-mt-4");
                panel.AddComponentParameter(55, "Template",
                    (RenderFragment<ModerateExamModel>)(exam => item => GetExaminationRenderFragment(exam)(item)));
                panel.CloseComponent();
            }));
            fieldset.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion




    #region View
    /// <summary>
    /// Handles a split-button click; a null item or a value other than the two known ones does
    /// nothing.
    /// </summary>
    private async Task CreateNewCaExam(RadzenSplitButtonItem? obj)
    {
        if (obj == null)
            return;

        switch (obj.Value)
        {
            case "create_ca":
                // ExamId.Empty tells AddExamination this is a new exam, so its dialog title begins
                // with "Create".
                await AddExamination(ExamId.Empty, MainExamModel.ExaminationTypeEnum.CaExamination);
                break;

            case "create_exam":
                await AddExamination(ExamId.Empty, MainExamModel.ExaminationTypeEnum.Examination);
                break;
        }

    }


    /// <summary>
    /// Exports one examination in the format chosen by the split-button value and previews it.
    /// "download_ques" and "questions" each make their own export, and any other value exports the
    /// fillable exam. A blank file name sends an alert and ends the method before the preview
    /// opens.
    /// </summary>
    private async Task ExportMainExam(RadzenSplitButtonItem splitButton, ExamId examId)
    {
        string? generatedFile;
        int objective = 0;
        switch (splitButton.Value)
        {
            case "download_ques":
                // First throws if no exam in _termExamination has this id. The count of objective
                // questions only picks the name: with 20 objective questions the third argument is
                // "ObjectiveQuestions", and with none it is "TheoryQuestions".
                objective = _termExamination.First(p => p.Id == examId).ObjectiveQuestions.Count;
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
                // Same objective-or-theory choice as above, but the third argument ends in "Exam",
                // for example "TheoryExam" when the exam has no objective questions.
                objective = _termExamination.First(p => p.Id == examId).ObjectiveQuestions.Count;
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

        // Nothing in this method shows the loader; this only hides one that is already shown
        // before the preview opens.
        Functions.ShowLoader(false);

        // The returned name goes to the viewer with IsLocal true, so the viewer treats it as a
        // local file.
        string fileLocation = generatedFile;
        // Esc and overlay clicks are turned off, so the preview closes only through its close
        // button.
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

    /// <summary>
    /// Exports the objective or theory result of one examination and previews it. The loader is
    /// shown first and hidden on both the failure path and the success path.
    /// </summary>
    private async Task ViewExamination(RadzenSplitButtonItem splitButton, ExamId examId)
    {
        Functions.ShowLoader(true);

        // Any value other than "objective" or "theory" yields an empty string without calling the
        // exporter, so it takes the error path below.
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

    /// <summary>
    /// Exports the examination summary and previews it, following the same loader, alert and
    /// preview steps as ViewExamination.
    /// </summary>
    private async Task DownloadExamResult(ExamId examId)
    {
        Functions.ShowLoader(true);
        // The token cancels after ten minutes, which bounds how long the summary export may run.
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


    /// <summary>
    /// Opens a Radzen tooltip with default options at the given element; the wrappers below only
    /// fix its text.
    /// </summary>
    private void ShowTooltip(ElementReference elementReference, string text) => TooltipService.Open(elementReference, text, new TooltipOptions());

    private void ShowDeleteExamTooltip(ElementReference args) => ShowTooltip(args, "Delete Exam");

    private void ShowChangePasswordTooltip(ElementReference args) => ShowTooltip(args, "Change Password");

    private void ShowDownloadExamResultTooltip(ElementReference args) => ShowTooltip(args, "Download Exam Result");

    /// <summary>
    /// Shows the same text as ShowDownloadExamResultTooltip.
    /// </summary>
    private void ShowDownloadResultTooltip(ElementReference args) => ShowTooltip(args, "Download Exam Result");

    private void ShowSendForCorrectionTooltip(ElementReference args) => ShowTooltip(args, "Send for Correction");

    #endregion



    #region Helper
    /// <summary>
    /// Opens CreateExaminationDialog for a new or existing exam and passes the id and type as the
    /// ExamId and ExamType parameters.
    /// </summary>
    private async Task AddExamination(ExamId id, MainExamModel.ExaminationTypeEnum type)
    {

        // The title starts with "Modify" for any id other than ExamId.Empty and with "Create"
        // otherwise, followed by the type's Description(). Unlike the previews, this dialog may be
        // closed with Esc or an overlay click.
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



    /// <summary>
    /// Doubles each single quote after formatting the value as a string, so "it's" becomes "it''s";
    /// a null value formats to an empty string.
    /// </summary>
    private static string EscapeSqlLiteral(object? value) => $"{value}".Replace("'", "''");

    #endregion

    #region Modifier




    #endregion

    #region send for correction (dates)







    #endregion

    /// <summary>
    /// Has the (sender, args) shape of an event handler, so it is async void and its caller cannot
    /// await it. Nothing happens unless the action succeeded.
    /// </summary>
    private async void OnActionCompleted(object a, CommonLibrary.Models.SuccessfulActionModel w)
    {
        if (w.IsActionSuccessful)
        {
            // Reloads the data before closing the dialog, so the list is current when it shows
            // again.
            await SetUp();
            DialogService.Close();
            // InvokeAsync runs StateHasChanged on the component's dispatcher, which is needed
            // because this handler may run outside the renderer's context.
            await InvokeAsync(StateHasChanged);
        }
    }
}
