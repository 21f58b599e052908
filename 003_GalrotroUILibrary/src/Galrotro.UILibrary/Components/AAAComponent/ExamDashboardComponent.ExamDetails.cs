/*
 * Builds the Blazor render fragments that an exam dashboard uses to show each exam's details and
 * its action buttons, working from ModerateExamModel items. Detail cells resolve session, term,
 * class and subject ids against the component's lookup lists and render the result through one
 * shared italic text fragment. Action buttons wire Radzen components to this component's handlers
 * (ViewExamination, SendForCorrection, SetExamination, AddExamination, ShowTooltip). The Moderate,
 * Send-for-correction, Send and View buttons are enabled only when the exam has questions, while
 * Modify is disabled once the exam is sent for moderation.
 */
using System.Collections.ObjectModel;
using Galrotro.UILibrary.Components.PartialRenderer;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent;

[Authorize]
public partial class ExamDashboardComponent
{
    private ObservableCollection<ModerateExamModel> MainExaminationList { get; set; } = [];
    private ObservableCollection<ModerateExamModel> MainExaminationForModerationList { get; set; } = [];
    private ObservableCollection<ModerateExamModel> MainExaminationForSetupList { get; set; } = [];
    private ObservableCollection<ModerateExamModel> MainExaminationForSubjectTeacherList { get; set; } = [];

    /// <summary>
    /// Both strings are computed once per component instance from the enum's GetValue result,
    /// converted to text.
    /// </summary>
    private string ObjectiveQuestionType { get; set; } = QuestionType.Objective.GetValue().ToString();
    private string TheoryQuestionType { get; set; } = QuestionType.Theory.GetValue().ToString();
    /// <summary>
    /// Returns true only when both question lists are empty, so an exam with even one objective or
    /// one theory question enables the buttons that depend on it.
    /// </summary>
    private static bool HasNoQuestions(ModerateExamModel exam) =>
        exam.ObjectiveQuestions.Count <= 0 && exam.TheoryQuestions.Count <= 0;

    /// <summary>
    /// Sequence numbers are fixed literals in source order so Blazor's diff can match frames across
    /// renders. A null text, such as when a lookup finds no match, passes through as the child
    /// content.
    /// </summary>
    private static RenderFragment DetailText(string? text) => builder =>
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle1);
        builder.AddComponentParameter(2, "Class", "rz-mb-0 font-italic");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
        builder.CloseComponent();
    };

    private RenderFragment ExamNameText(ModerateExamModel exam) =>
        DetailText(exam.ExaminationName);

    /// <summary>
    /// FirstOrDefault scans the list on every render, and when no session matches the exam's id the
    /// name is null and the cell shows no text; the term, class and subject cells below follow the
    /// same rule.
    /// </summary>
    private RenderFragment ExamSessionText(ModerateExamModel exam) =>
        DetailText(_sessionList.FirstOrDefault(p => p.Id == exam.SessionId)?.SessionName);

    private RenderFragment ExamTermText(ModerateExamModel exam) =>
        DetailText(_termList.FirstOrDefault(p => p.Id == exam.TermId)?.TermName);

    private RenderFragment ExamClassText(ModerateExamModel exam) =>
        DetailText(_allClasses.FirstOrDefault(p => p.Id == exam.ClassId)?.ClassName);

    private RenderFragment ExamSubjectText(ModerateExamModel exam) =>
        DetailText(_allSubjects.FirstOrDefault(p => p.Id == exam.SubjectId)?.SubjectName);

    /// <summary>
    /// TotalTime goes through ToTimeSpan to total seconds before formatting, so a stored 01:30:00
    /// becomes 5400 seconds.
    /// </summary>
    private RenderFragment ExamDurationText(ModerateExamModel exam) =>
        DetailText(Functions.SecondsToReadableTime(exam.TotalTime.ToTimeSpan().TotalSeconds));

    /// <summary>
    /// RefreshSetup is bound to SetUp with this component as receiver, so when the partial invokes
    /// it, SetUp runs here and this component re-renders afterwards.
    /// </summary>
    private RenderFragment ExamQuestionsPartial(ModerateExamModel exam, bool isObjective) => builder =>
    {
        builder.OpenComponent<ExamDashboardPartial>(0);
        builder.AddComponentParameter(1, "IsModerator", IsModerator);
        builder.AddComponentParameter(2, "Exam", exam);
        builder.AddComponentParameter(3, "IsObjective", isObjective);
        builder.AddComponentParameter(4, "RefreshSetup", EventCallback.Factory.Create(this, SetUp));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each item is disabled when its own question list is empty, and its Value carries the enum
    /// name, so a click handler can tell objective from theory by the item it receives. With action
    /// "Moderate", the labels read "Moderate Objective Qns" and "Moderate Theory Qns".
    /// </summary>
    private static RenderFragment QuestionTypeItems(ModerateExamModel exam, string action) => builder =>
    {
        builder.OpenComponent<RadzenSplitButtonItem>(0);
        builder.AddComponentParameter(1, "Text", $"{action} Objective Qns");
        builder.AddComponentParameter(2, "Disabled", exam.ObjectiveQuestions.Count <= 0);
        builder.AddComponentParameter(3, "Value", Enum.GetName(QuestionType.Objective));
        builder.AddComponentParameter(4, "Icon", "abc");
        builder.CloseComponent();
        builder.OpenComponent<RadzenSplitButtonItem>(5);
        builder.AddComponentParameter(6, "Text", $"{action} Theory Qns");
        builder.AddComponentParameter(7, "Disabled", exam.TheoryQuestions.Count <= 0);
        builder.AddComponentParameter(8, "Value", Enum.GetName(QuestionType.Theory));
        builder.AddComponentParameter(9, "Icon", "draw");
        builder.CloseComponent();
    };

    private RenderFragment ModerateExamButton(ModerateExamModel exam) => builder =>
    {
        builder.OpenComponent<RadzenSplitButton>(0);
        // The split button hands the clicked RadzenSplitButtonItem to ViewExamination together
        // with the exam id, so the item's Value decides which question type opens.
        builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, args => ViewExamination(exam.Id, args)));
        builder.AddComponentParameter(2, "Icon", "add_task");
        builder.AddComponentParameter(3, "AlwaysOpenPopup", true);
        builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Info);
        builder.AddComponentParameter(5, "Size", ButtonSize.Small);
        builder.AddComponentParameter(6, "Disabled", HasNoQuestions(exam));
        builder.AddComponentParameter(7, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, $"Moderate {exam.ExaminationType.DisplayName()}")));
        // The two question-type items are nested as the split button's child content, so they
        // appear in its popup.
        builder.AddAttribute(8, "ChildContent", QuestionTypeItems(exam, "Moderate"));
        builder.CloseComponent();
    };

    private RenderFragment SendForCorrectionButton(ModerateExamModel exam) => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Icon", "reply_all");
        // The mouse event arguments are discarded; only the exam id reaches SendForCorrection.
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, _ => SendForCorrection(exam.Id)));
        builder.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Warning);
        builder.AddComponentParameter(4, "Disabled", HasNoQuestions(exam));
        // Unlike the other buttons, the tooltip uses a fixed method group, so its text does not
        // depend on the exam type.
        builder.AddComponentParameter(5, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, ShowSendForCorrectionTooltip));
        builder.CloseComponent();
    };

    private RenderFragment SendExamButton(ModerateExamModel exam) => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Icon", "send");
        builder.AddComponentParameter(2, "Text", "Send");
        // The false argument is passed to SetExamination along with the exam id on every Send
        // click.
        builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, _ => SetExamination(exam.Id, false)));
        builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Success);
        builder.AddComponentParameter(5, "Disabled", HasNoQuestions(exam));
        builder.AddComponentParameter(6, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, $"Set {exam.ExaminationType.DisplayName()}")));
        builder.CloseComponent();
    };

    /// <summary>
    /// Behaves like the moderate button and routes clicks through the same ViewExamination handler;
    /// only the item labels and the tooltip say "View".
    /// </summary>
    private RenderFragment ViewExamButton(ModerateExamModel exam) => builder =>
    {
        builder.OpenComponent<RadzenSplitButton>(0);
        builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, args => ViewExamination(exam.Id, args)));
        builder.AddComponentParameter(2, "Icon", "add_task");
        builder.AddComponentParameter(3, "AlwaysOpenPopup", true);
        builder.AddComponentParameter(4, "Size", ButtonSize.Small);
        builder.AddComponentParameter(5, "ButtonStyle", ButtonStyle.Info);
        builder.AddComponentParameter(6, "Disabled", HasNoQuestions(exam));
        builder.AddComponentParameter(7, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, $"View {exam.ExaminationType.DisplayName()}")));
        builder.AddAttribute(8, "ChildContent", QuestionTypeItems(exam, "View"));
        builder.CloseComponent();
    };

    private RenderFragment ModifyExamButton(ModerateExamModel exam) => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Icon", "edit");
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, _ => AddExamination(exam.Id, exam.ExaminationType)));
        builder.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Dark);
        builder.AddComponentParameter(4, "Size", ButtonSize.Small);
        // Editing is gated on IsSentForModeration rather than on question count, so an exam with
        // no questions can still be opened in AddExamination with its id and type.
        builder.AddComponentParameter(5, "Disabled", exam.IsSentForModeration);
        builder.AddComponentParameter(6, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, $"Modify {exam.ExaminationType.DisplayName()}")));
        builder.CloseComponent();
    };
}
