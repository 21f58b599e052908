/*
 * Counts the questions attached to an exam for display, and lets the user clear an exam's
 * objective or theory question list after confirming. On initialization, the IsObjective and
 * IsModerator parameters choose which store is queried and whether the result goes to _objCount or
 * _theoryCount. Clearing reloads the exam from ExamModerateDb, swaps one list for an empty one in
 * a record copy, saves it, and then asks the parent to refresh through RefreshSetup.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.PartialRenderer;

[Authorize]
public partial class ExamDashboardPartial
{
    #region Variables
    /// <summary>
    /// Filled by the question count query on initialization: with IsObjective true it counts the
    /// exam's objective questions.
    /// </summary>
    private List<ObjectiveQuestionModerationModel> _qns = [];
    private int _objCount = 0;
    private int _theoryCount = 0;
    #endregion

    #region Props
   
    [Inject]
    private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<ModerateExamModel> ExamModerateDb { get; set; } = null!;

    [Inject]
    private TooltipService TooltipService { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<ObjectiveQuestionModerationModel> ModerateQuestionDb { get; set; } = null!;

    [Parameter]
    public bool IsModerator { get; set; }

    [Parameter]
    public ModerateExamModel Exam { get; set; } = null!;

    [Parameter]
    public bool IsObjective { get; set; }

    [Parameter]
    public EventCallback RefreshSetup { get; set; }

    #endregion

    #region Functions

    protected override async Task OnInitializedAsync()
    {
        if (IsObjective)
        {
            // Only the question ids are kept, because the query below matches stored rows by id.
            // Rows with HasDependent set to true are left out of the count, so the count can be
            // lower than the list length.
            var qnsList = Exam.ObjectiveQuestions.Select(p => p.QuestionId).ToList();
            if (IsModerator)
            {
                var objectives = await ModerateQuestionDb.Include(p => qnsList.Any(q => q == p.QuestionId) && p.HasDependent == false,
                    Functions.GetIncludes<ObjectiveQuestionModerationModel>(p => p.QuestionId, p => p.HasDependent), 0, 5000);
                _objCount = objectives.Count;
            }
            else
            {
                var objectives = await QuestionDb.Include(p => qnsList.Any(q => q == p.Id) && p.HasDependent == false,
                    Functions.GetIncludes<QuestionModel>(p => p.Id, p => p.HasDependent), 0, 5000);
                _objCount = objectives.Count;
            }
        }
        else
        {
            var qnsList = Exam.TheoryQuestions.Select(p => p.QuestionId).ToList(); 

            if (IsModerator)
            {
                var objectives = await ModerateQuestionDb.Include(p => qnsList.Any(q => q == p.QuestionId) && p.HasDependent == false,
                    Functions.GetIncludes<ObjectiveQuestionModerationModel>(p => p.QuestionId, p => p.HasDependent), 0, 5000);
                _theoryCount = objectives.Count;
            }
            else
            {
                var theory = await TheoryQuestionDb.Include(p => qnsList.Any(q => q == p.Id) && p.HasDependent == false,
                    Functions.GetIncludes<TheoryQuestionModel>(p => p.Id, p => p.HasDependent), 0, 5000);
                _theoryCount = theory.Count;
            }
        }
    }

    private void ShowTooltip(ElementReference elementReference, string text)
    {
        // new() passes default tooltip options.
        TooltipService.Open(elementReference, text, new());
    }

    private async Task ClearExamQns(ExamId examId, bool objective)
    {
        // Reads the stored exam by id rather than using the Exam parameter, so the update below
        // starts from the saved record. If nothing is found, an alert is broadcast through the
        // messenger and nothing changes.
        var exam = await ExamModerateDb.SelectOne(p => p.Id == examId, "ClearExamQns");
        if(exam == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel { Message = "Error getting Examination"});
            return;
        }

        var close = await DialogService.Confirm($"Do you wish to Clear {exam.ExaminationName} Examination {(objective ? "Objective" : "Theory")} Questions?",
            $"Clear {exam.ExaminationType.DisplayName()} {(objective ? "Objective" : "Theory")} Questions", new() {Resizable = false,Draggable =false,
            CloseDialogOnEsc=true,CloseDialogOnOverlayClick=true,ShowClose=true,ShowTitle=true,
            CancelButtonText="No",OkButtonText ="Clear"});
        // Confirm yields a nullable bool, so both "No" and closing the dialog with Esc or an
        // overlay click (null) cancel the clear.
        if (close != true)
            return;

        if (objective)
        {
            // The with expression copies the record and keeps every other field, so only the
            // chosen question list is emptied.
            exam = exam with { ObjectiveQuestions = [] };
        }
        else
        {
            exam = exam with { TheoryQuestions = [] };
        }
        await ExamModerateDb.Update(exam, "ClearExamQns");
        // The parent's refresh is awaited before StateHasChanged so this component re-renders
        // after the parent has reloaded.
        await RefreshSetup.InvokeAsync();

        StateHasChanged();

    }

    #endregion
}
