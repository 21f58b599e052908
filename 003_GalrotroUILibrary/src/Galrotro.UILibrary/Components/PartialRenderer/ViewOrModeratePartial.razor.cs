/*
 * Shows one question of an exam under moderation, built by hand with RenderTreeBuilder, and lets a
 * moderator accept, reject or reset it. On initialisation it reloads the exam from local storage
 * and finds this question's moderation entry in the objective or theory list. If the question
 * depends on another, it also loads that question's text, from the question stores or the
 * moderation store depending on CanModerate. Rendering only reads these cached fields: the border
 * colour, comment row and button set all follow the entry held in _qns. Each action rewrites that
 * entry inside the exam record, stamps LastModified, writes the exam back through ModerateExamDb,
 * then refreshes _qns and re-renders.
 */
using System.Linq.Expressions;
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
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.PartialRenderer;

/// <summary>
/// Requires an authenticated user. Question must be non-null, because both rendering and
/// initialisation dereference it without a guard.
/// </summary>
[Authorize]
public class ViewOrModeratePartial : ComponentBase
{
    /// <summary>
    /// Moderation copies of questions, looked up by QuestionId. A moderator reads the dependent
    /// question's text from here, for both objective and theory questions.
    /// </summary>
    [Inject] private ILocalDataAccess<ObjectiveQuestionModerationModel> ModerationQnsDb { get; set; } = null!;
    /// <summary>
    /// Objective questions looked up by Id. Used for the dependent question's text only when the
    /// viewer cannot moderate.
    /// </summary>
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;
    /// <summary>
    /// Theory questions looked up by Id. Used for the dependent question's text only when the
    /// viewer cannot moderate.
    /// </summary>
    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;
    /// <summary>
    /// Store of exams under moderation. It is the source and the destination of every accept,
    /// reject and reset.
    /// </summary>
    [Inject] private ILocalDataAccess<ModerateExamModel> ModerateExamDb { get; set; } = null!;
    /// <summary>
    /// Its UserId is compared with Exam.AddedBy to decide whether the edit button and the narrower
    /// comment column appear.
    /// </summary>
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    [Inject] private TooltipService TooltipService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    
    
    /// <summary>
    /// The question being displayed. Its QuestionId is matched against the exam's lists, and its
    /// DependentQuestionId decides whether a second question's text is loaded.
    /// </summary>
    [Parameter]
    public ObjectiveQuestionModerationModel Question { get; set; } = null!;
    /// <summary>
    /// Chooses which exam list, ObjectiveQuestions or TheoryQuestions, holds this question's
    /// moderation entry. Only Objective renders the four option cards.
    /// </summary>
    [Parameter]
    public QuestionType Type { get; set; }
    /// <summary>
    /// OnInitializedAsync reads Exam.Id without a null check, so this must be supplied before the
    /// component initialises. The component later replaces it with the stored copy.
    /// </summary>
    [Parameter]
    public ModerateExamModel Exam { get; set; } = null!;
    /// <summary>
    /// True shows the accept, reject and reset buttons. It also switches the dependent-question
    /// lookup to the moderation store.
    /// </summary>
    [Parameter]
    public bool CanModerate { get; set; }
    
    /// <summary>
    /// Raised after theory-question actions and after a reset of a theory question.
    /// Objective-question actions do not raise it.
    /// </summary>
    [Parameter] public EventCallback ExamChanged { get; set; }

    /// <summary>
    /// This question's moderation entry inside Exam. It stays null until OnInitializedAsync
    /// finishes or when no entry matches, and rendering then treats the question as neither
    /// accepted nor moderated.
    /// </summary>
    private ModerationQuestionIdModel? _qns;
    /// <summary>
    /// Only one of these four dependent-question fields is filled, chosen by Type and CanModerate.
    /// All stay null when DependentQuestionId is QuestionId.Empty.
    /// </summary>
    private QuestionModel? _questionDet;
    private ObjectiveQuestionModerationModel? _moderationQns;
    private TheoryQuestionModel? _theoryQns;
    private ObjectiveQuestionModerationModel? _moderationTheoryQns;

    /// <summary>
    /// The first render can happen while OnInitializedAsync is still awaiting, so every use of the
    /// cached fields tolerates null.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without an exam nothing is emitted, not even the outer container.
        if (Exam is null)
            return;

        builder.OpenElement(0, "div");
        // An accepted entry gives a green border. A rejected, unmoderated or not-yet-loaded entry
        // (_qns null) all give the red one.
        builder.AddAttribute(1, "class",
            "col-12 overflow-auto border " + (_qns is { IsAccepted: true } ? "border-success" : "border-danger"));
        builder.AddAttribute(2, "style", "max-height: 50vh;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12 mt-3");
        builder.OpenComponent<RadzenCard>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(9);
            card.AddComponentParameter(10, "TextStyle", TextStyle.Subtitle2);
            card.AddComponentParameter(11, "TagName", TagName.H5);
            card.AddComponentParameter(12, "class", "fw-bold");
            card.AddComponentParameter(13, "Text", "Question");
            card.CloseComponent();
            card.OpenComponent<RadzenText>(14);
            card.AddComponentParameter(15, "class", "previewMaths overflow-hidden");
            // The question text goes through a separate method, so a dependent question's text can
            // be placed before it inside the same RadzenText.
            card.AddAttribute(16, "ChildContent", (RenderFragment)RenderQuestionText);
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (Type == QuestionType.Objective)
        {
            builder.AddMarkupContent(17, "<hr class=\"my-2\">");
            // RenderOption reuses sequence numbers 0 to 27 on every call. Wrapping each call in
            // its own region gives it a separate numbering scope, so the four option cards don't
            // collide during diffing.
            builder.OpenRegion(18);
            // Passing null as answerClass leaves the Answer badge without an extra class. Only
            // option 3 passes "p-1".
            RenderOption(builder, "Option 1", Question.Option1, null);
            builder.CloseRegion();
            // The d-block d-md-none separators appear only on small screens, where the col-md-6
            // cards stack into a single column.
            builder.AddMarkupContent(19, "<hr class=\"d-block d-md-none my-2\">");
            builder.OpenRegion(20);
            RenderOption(builder, "Option 2", Question.Option2, null);
            builder.CloseRegion();
            builder.AddMarkupContent(21, "<hr class=\"my-2\">");
            builder.OpenRegion(22);
            RenderOption(builder, "Option 3", Question.Option3, "p-1");
            builder.CloseRegion();
            builder.AddMarkupContent(23, "<hr class=\"d-block d-md-none my-2\">");
            builder.OpenRegion(24);
            RenderOption(builder, "Option 4", Question.Option4, null);
            builder.CloseRegion();
        }

        // A comment is shown only for a question that is not accepted and has a non-blank comment.
        // Rejection sets such a comment, while accept and reset clear it.
        if (_qns is { IsAccepted: false } && !string.IsNullOrWhiteSpace(_qns.Comment))
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-12 row mt-1 mb-1");
            builder.OpenElement(27, "div");
            // The exam's author gets a narrower column, which leaves room for the edit button
            // beside the comment. Any other user gets the full row width.
            builder.AddAttribute(28, "class", Exam.AddedBy != SessionVariables.UserId ? "col-12" : "col-10 col-md-11");
            builder.OpenElement(29, "strong");
            builder.AddContent(30, "Comment: ");
            builder.OpenElement(31, "em");
            builder.AddContent(32, _qns.Comment);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            if (Exam.AddedBy == SessionVariables.UserId)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "col-2 col-md-1 text-end");
                builder.OpenComponent<RadzenButton>(35);
                builder.AddComponentParameter(36, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => ModifyQuestion(_qns!.QuestionId)));
                builder.AddComponentParameter(37, "Icon", "edit");
                builder.AddComponentParameter(38, "ButtonStyle", ButtonStyle.Secondary);
                builder.AddComponentParameter(39, "Size", ButtonSize.Medium);
                // RadzenButton passes its element reference on MouseEnter. That reference anchors
                // the tooltip.
                builder.AddComponentParameter(40, "MouseEnter",
                    EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Modify Question")));
                builder.AddComponentParameter(41, "class", "rz-border-radius-10 rz-shadow-8");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (CanModerate)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "col-12 row mt-1 mb-1");
            // A moderated entry, whether accepted or rejected, offers only Reset. Anything else,
            // including a null _qns before loading, offers Reject and Approve.
            if (_qns is { IsModerated: true })
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "col-12 text-center p-0");
                builder.OpenComponent<RadzenButton>(46);
                builder.AddComponentParameter(47, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => ResetQuestionModeration(Question.QuestionId)));
                builder.AddComponentParameter(48, "Icon", "restart_alt");
                builder.AddComponentParameter(49, "ButtonStyle", ButtonStyle.Primary);
                builder.AddComponentParameter(50, "MouseEnter",
                    EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Reset Moderation")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "col-6 text-start p-0 pe-2");
                builder.OpenComponent<RadzenButton>(53);
                builder.AddComponentParameter(54, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => RejectQuestion(Question.QuestionId)));
                builder.AddComponentParameter(55, "Icon", "cancel");
                builder.AddComponentParameter(56, "ButtonStyle", ButtonStyle.Danger);
                builder.AddComponentParameter(57, "MouseEnter",
                    EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Reject Question")));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "col-6 text-end p-0 pe-2");
                builder.OpenComponent<RadzenButton>(60);
                builder.AddComponentParameter(61, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => AcceptQuestion(Question.QuestionId)));
                builder.AddComponentParameter(62, "Icon", "done");
                builder.AddComponentParameter(63, "ButtonStyle", ButtonStyle.Success);
                builder.AddComponentParameter(64, "MouseEnter",
                    EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, "Approve Question")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The dependent question's text, when loaded, is written as raw HTML followed by a line break,
    /// and this question's own text follows. If the lookup found nothing, only this question's text
    /// appears.
    /// </summary>
    private void RenderQuestionText(RenderTreeBuilder builder)
    {
        if (Question.DependentQuestionId != QuestionId.Empty)
        {
            if (Type == QuestionType.Objective)
            {
                if (!CanModerate)
                {
                    if (_questionDet is not null)
                    {
                        // Casting to MarkupString makes Blazor insert the string as HTML instead
                        // of encoding it, so markup stored in the question is rendered as is.
                        builder.AddContent(0, (MarkupString)_questionDet.Question);
                        builder.AddMarkupContent(1, "<br>");
                    }
                }
                else if (_moderationQns is not null)
                {
                    builder.AddContent(2, (MarkupString)_moderationQns.Question);
                    builder.AddMarkupContent(3, "<br>");
                }
            }
            else if (Type == QuestionType.Theory)
            {
                if (!CanModerate)
                {
                    if (_theoryQns is not null)
                    {
                        builder.AddContent(4, (MarkupString)_theoryQns.Question);
                        builder.AddMarkupContent(5, "<br>");
                    }
                }
                else if (_moderationTheoryQns is not null)
                {
                    builder.AddContent(6, (MarkupString)_moderationTheoryQns.Question);
                    builder.AddMarkupContent(7, "<br>");
                }
            }
        }

        // This question's own text is always rendered last, whether or not a dependent question
        // was found.
        builder.AddContent(8, (MarkupString)Question.Question);
    }

    /// <summary>
    /// Builds one option card with a title, the option's HTML, and an "Answer" badge when the
    /// option text equals Question.Answer. The comparison is plain string equality, so two options
    /// with identical text would both carry the badge.
    /// </summary>
    private void RenderOption(RenderTreeBuilder builder, string title, string option, string? answerClass)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-md-6");
        builder.OpenComponent<RadzenCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(4, "div");
            card.AddAttribute(5, "class", "row");
            card.OpenElement(6, "div");
            card.AddAttribute(7, "class", "col-7");
            card.OpenComponent<RadzenText>(8);
            card.AddComponentParameter(9, "TextStyle", TextStyle.Subtitle2);
            card.AddComponentParameter(10, "TagName", TagName.H5);
            card.AddComponentParameter(11, "class", "fw-bold");
            card.AddComponentParameter(12, "Text", title);
            card.CloseComponent();
            card.CloseElement();
            card.OpenElement(13, "div");
            card.AddAttribute(14, "class", "col-5");
            if (Question.Answer == option)
            {
                card.OpenComponent<RadzenButton>(15);
                card.AddComponentParameter(16, "Icon", "check_circle");
                if (answerClass is not null)
                    card.AddComponentParameter(17, "class", answerClass);
                card.AddComponentParameter(18, "ButtonStyle", ButtonStyle.Success);
                card.AddComponentParameter(19, "Size", ButtonSize.ExtraSmall);
                // The badge is a disabled button, used purely as a visual marker.
                card.AddComponentParameter(20, "Disabled", true);
                card.AddComponentParameter(21, "Text", "Answer");
                card.CloseComponent();
            }
            card.CloseElement();
            card.OpenElement(22, "div");
            card.AddAttribute(23, "class", "col-12 overflow-hidden");
            card.OpenComponent<RadzenText>(24);
            card.AddComponentParameter(25, "class", "previewMaths");
            card.AddAttribute(26, "ChildContent",
                (RenderFragment)(text => text.AddContent(27, (MarkupString)option)));
            card.CloseComponent();
            card.CloseElement();
            card.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders once when this method first yields and again when it completes, so the first
    /// render sees the Exam parameter and a null _qns.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var moderateExam = await ModerateExamDb.SelectOne(p => p.Id == Exam.Id);
        // Falls back to the Exam parameter when no stored exam has that Id. The lists searched
        // below then come from the parameter.
        Exam = moderateExam ?? Exam;
        // FirstOrDefault returns null when the question is missing from the list. Any Type other
        // than Objective or Theory gets an empty entry instead.
        var qId = Type switch
        {
            QuestionType.Objective =>
                Exam.ObjectiveQuestions.FirstOrDefault(p => p.QuestionId == Question.QuestionId),
            QuestionType.Theory =>
                Exam.TheoryQuestions.FirstOrDefault(p => p.QuestionId == Question.QuestionId),
            _ => new ModerationQuestionIdModel()
        };

        _qns = qId;

        // Only questions with a dependent need a second lookup. Here Objective checks Type
        // explicitly, while every non-objective Type is treated as theory.
        if (Question.DependentQuestionId != QuestionId.Empty)
        {
            if (Type == QuestionType.Objective)
            {
                if (!CanModerate)
                    _questionDet = await QuestionDb.SelectOne(p => p.Id == Question.DependentQuestionId);
                else
                    _moderationQns = await ModerationQnsDb.SelectOne(p => p.QuestionId == Question.DependentQuestionId);
            }
            else
            {
                if (!CanModerate)
                {
                    _theoryQns = await TheoryQuestionDb.SelectOne(p => p.Id == Question.DependentQuestionId);
                }
                else
                    _moderationTheoryQns =
                        await ModerationQnsDb.SelectOne(p => p.QuestionId == Question.DependentQuestionId);
            }
        }
    }

    /// <summary>
    /// The route segment depends on Type. Any other Type leaves the page where it is.
    /// </summary>
    private void ModifyQuestion(QuestionId id)
    {
        switch (Type)
        {
            case QuestionType.Objective:
                NavManager.NavigateTo($"Question/Modify/{id}");
                break;
            case QuestionType.Theory:
                NavManager.NavigateTo($"Question/ModifyTheory/{id}");
                break;
        }
    }
    
    private void ShowTooltip(ElementReference elementReference, string text) =>
        TooltipService.Open(elementReference, text, new TooltipOptions());

    /// <summary>
    /// Puts the entry back to not moderated, not accepted and with no comment. Unlike accept and
    /// reject, this works on the in-memory Exam rather than reloading it from storage.
    /// </summary>
    private async Task ResetQuestionModeration(QuestionId id)
    {
        switch (Type)
        {
            case QuestionType.Objective:
                var idx = Exam.ObjectiveQuestions.FindIndex(p => p.QuestionId == id);
                if (idx >= 0)
                {
                    // Entries are records, so `with` makes a changed copy. That copy then replaces
                    // the element in the list.
                    var newQ = Exam.ObjectiveQuestions[idx] with
                    {
                        IsModerated = false,
                        IsAccepted = false,
                        Comment = string.Empty
                    };

                    // The list is modified in place. The `with` copy below shares the same list
                    // reference, so the stored exam carries the reset entry.
                    Exam.ObjectiveQuestions[idx] = newQ;
                    // Exam itself is not reassigned here. Only the copy written to storage carries
                    // the new LastModified.
                    var newE = Exam with
                    {
                        LastModified = DateTimeOffset.UtcNow
                    };

                    // The cache is updated before the storage write, so the next render shows the
                    // reset buttons even while Update is pending.
                    _qns = newQ;
                    await ModerateExamDb.Update(newE);
                }
                
                break;
            case QuestionType.Theory:
                var idx2 = Exam.TheoryQuestions.FindIndex(p => p.QuestionId == id);
                if (idx2 >= 0)
                {
                    var newQ = Exam.TheoryQuestions[idx2] with
                    {
                        IsModerated = false,
                        IsAccepted = false,
                        Comment = string.Empty
                    };

                    Exam.TheoryQuestions[idx2] = newQ;
                    var newE = Exam with
                    {
                        LastModified = DateTimeOffset.UtcNow
                    };

                    _qns = newQ;
                    await ModerateExamDb.Update(newE);
                    await ExamChanged.InvokeAsync();
                }
                
                break;
        }

        // InvokeAsync runs the re-render on the renderer's dispatcher. It runs even when no entry
        // matched and nothing changed.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Two-way bound to the dialog's text area. It is cleared only after a successful rejection, so
    /// text typed and then closed without saving reappears the next time the dialog opens.
    /// </summary>
    private string _rejectComment = string.Empty;
    
    private async Task RejectQuestion(QuestionId id)
    {
        // The dialog body is a render fragment with its own sequence numbers. Close returns false
        // and Save returns true through ds.Close, and that value becomes dialogResult.
        var dialogResult = await DialogService.OpenAsync("Question Rejection Reason",
            ds => builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddComponentParameter(1, "Gap", "1.5rem");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenCard>(3);
                    stack.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenText>(5);
                        card.AddComponentParameter(6, "TextStyle", TextStyle.Subtitle2);
                        card.AddComponentParameter(7, "TagName", TagName.H3);
                        card.AddComponentParameter(8, "Text", "Reason / Comment");
                        card.CloseComponent();
                        card.OpenComponent<RadzenTextArea>(9);
                        card.AddComponentParameter(10, "Placeholder", "Enter reason why question is rejected");
                        card.AddComponentParameter(11, "Rows", 3);
                        card.AddComponentParameter(12, "class", "col-12");
                        card.AddComponentParameter(13, "Value", _rejectComment);
                        card.AddComponentParameter(14, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => _rejectComment = value));
                        // ValueExpression completes the manual equivalent of @bind-Value, together
                        // with Value and ValueChanged.
                        card.AddComponentParameter(15, "ValueExpression",
                            (Expression<Func<string>>)(() => _rejectComment));
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                    stack.OpenElement(16, "div");
                    stack.AddAttribute(17, "class", "row");
                    stack.OpenElement(18, "div");
                    stack.AddAttribute(19, "class", "col-6 text-start");
                    stack.OpenComponent<RadzenButton>(20);
                    stack.AddComponentParameter(21, "Text", "Close");
                    stack.AddComponentParameter(22, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, _ => ds.Close(false)));
                    stack.AddComponentParameter(23, "ButtonStyle", ButtonStyle.Light);
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.OpenElement(24, "div");
                    stack.AddAttribute(25, "class", "col-6 text-end");
                    stack.OpenComponent<RadzenButton>(26);
                    stack.AddComponentParameter(27, "Text", "Save");
                    stack.AddComponentParameter(28, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, _ => ds.Close(true)));
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.CloseElement();
                }));
                builder.CloseComponent();
            },
            new DialogOptions
            {
                ShowClose = true,
                CloseDialogOnEsc = true,
                CloseDialogOnOverlayClick = false,
                ShowTitle = true,
            });
        
        // Any result other than true leaves storage and _qns untouched.
        if(dialogResult is not null && dialogResult == true)
        {
            // An empty or whitespace-only reason is refused. The user is alerted through the
            // default messenger, and nothing is written.
            if (string.IsNullOrWhiteSpace(_rejectComment))
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Question Reject Error",
                    Message = "Rejection comment cannot be empty",
                    OkText = "Ok",
                });

                return;
            }
            
            // The exam is read fresh from storage, so the rejection applies to the stored state
            // rather than to the possibly older Exam parameter.
            var moderateExam = await ModerateExamDb.SelectOne(p => p.Id == Exam.Id);
            if(moderateExam is null)
            {
                WeakReferenceMessenger.Default.Send(new AlertModalModel
                {
                    Title = "Question Reject Error",
                    Message = "Error getting exam. Kindly re-sync exam",
                    OkText = "Ok",   
                });
                // A re-render is requested on this failure path. The index-not-found paths below
                // return without one.
                await InvokeAsync(StateHasChanged);
                return;
            }
            
            switch (Type)
            {
                case QuestionType.Objective:
                    var idx = moderateExam.ObjectiveQuestions.FindIndex(p => p.QuestionId == id);
                    if (idx < 0)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertModalModel
                        {
                            Title = "Question Reject Error",
                            Message = "Error getting exam. Kindly re-sync exam",
                            OkText = "Ok",
                        });
                        return;
                    }

                    var newQ = moderateExam.ObjectiveQuestions[idx] with
                    {
                        Comment = _rejectComment,
                        IsAccepted = false,
                        IsModerated = true
                    };

                    moderateExam.ObjectiveQuestions[idx] = newQ;
                    _rejectComment = string.Empty;
                    // The list is taken after the rejected entry was replaced, so it may contain
                    // newQ itself. Every entry with HasDependent in the whole exam is swept, not
                    // only those related to this question.
                    var hasDeps = moderateExam.ObjectiveQuestions.Where(p => p.HasDependent).ToList();
                    if (hasDeps.Count > 0)
                    {
                        foreach (var q in hasDeps)
                        {
                            var indx = moderateExam.ObjectiveQuestions.FindIndex(p => p.QuestionId == q.QuestionId);
                            // Skipping idx keeps the rejected entry's new comment. Without it, a
                            // rejected question that has HasDependent would be rewritten with
                            // Comment empty, and the comment row would disappear.
                            if(indx >= 0 && indx != idx)
                                moderateExam.ObjectiveQuestions[indx] = q with
                                {
                                    IsModerated = true,
                                    Comment = string.Empty,
                                };
                        }
                    }

                    var newE = moderateExam with
                    {
                        LastModified = DateTimeOffset.UtcNow
                    };

                    moderateExam = newE;
                    await ModerateExamDb.Update(moderateExam);

                    // Exam and _qns are replaced only after Update completes, so a failed write
                    // leaves the displayed state as it was.
                    Exam = moderateExam;
                    _qns = newQ;
                    
                    break;
                case QuestionType.Theory:
                    var idx2 = moderateExam.TheoryQuestions.FindIndex(p => p.QuestionId == id);
                    if (idx2 < 0)
                    {
                        WeakReferenceMessenger.Default.Send(new AlertModalModel
                        {
                            Title = "Question Reject Error",
                            Message = "Error getting exam. Kindly re-sync exam",
                            OkText = "Ok",
                        });
                        return;
                    }

                    var newQ2 = moderateExam.TheoryQuestions[idx2] with
                    {
                        Comment = _rejectComment,
                        IsAccepted = false,
                        IsModerated = true
                    };

                    moderateExam.TheoryQuestions[idx2] = newQ2;
                    _rejectComment = string.Empty;
                    var hasDeps2 = moderateExam.TheoryQuestions.Where(p => p.HasDependent).ToList();
                    if (hasDeps2.Count > 0)
                    {
                        foreach (var q in hasDeps2)
                        {
                            var indx = moderateExam.TheoryQuestions.FindIndex(p => p.QuestionId == q.QuestionId);
                            if(indx >= 0 && indx != idx2)
                                moderateExam.TheoryQuestions[indx] = q with
                                {
                                    IsModerated = true,
                                    Comment = string.Empty,
                                };
                        }
                    }
                    
                    var newE2 = moderateExam with
                    {
                        LastModified = DateTimeOffset.UtcNow
                    };

                    moderateExam = newE2;
                    await ModerateExamDb.Update(moderateExam);
                    
                    Exam = moderateExam;
                    _qns = newQ2;
                    // Only the theory branch notifies the parent here.
                    await ExamChanged.InvokeAsync();
                    break;
                // Unknown types return before the re-render below.
                default:
                    return;
            }

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Mirrors RejectQuestion without the dialog. The exam is reloaded, the entry is marked
    /// moderated and accepted with the comment cleared, and the exam is written back.
    /// </summary>
    private async Task AcceptQuestion(QuestionId id)
    {
        var moderateExam = await ModerateExamDb.SelectOne(p => p.Id == Exam.Id);
        if(moderateExam is null)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Question Reject Error",
                Message = "Error getting exam. Kindly re-sync exam",
                OkText = "Ok",
            });
            return;
        }
            
        switch (Type)
        {
            case QuestionType.Objective:
                var idx = moderateExam.ObjectiveQuestions.FindIndex(p => p.QuestionId == id);
                if (idx < 0)
                {
                    WeakReferenceMessenger.Default.Send(new AlertModalModel
                    {
                        Title = "Question Reject Error",
                        Message = "Error getting exam. Kindly re-sync exam",
                        OkText = "Ok",
                    });
                    return;
                }

                var newQ = moderateExam.ObjectiveQuestions[idx] with
                {
                    Comment = string.Empty,
                    IsAccepted = true,
                    IsModerated = true
                };

                moderateExam.ObjectiveQuestions[idx] = newQ;
                
                // The snapshot follows the replacement at idx, so if the accepted entry itself has
                // HasDependent it is rewritten from newQ. It stays accepted, which is why no idx
                // exclusion is needed here.
                var hasDeps = moderateExam.ObjectiveQuestions.Where(p => p.HasDependent).ToList();
                if (hasDeps.Count > 0)
                {
                    foreach (var q in hasDeps)
                    {
                        var indx = moderateExam.ObjectiveQuestions.FindIndex(p => p.QuestionId == q.QuestionId);
                        // The snapshot's q values are written back. For example, a HasDependent
                        // entry at index 2 with IsAccepted false becomes moderated with an empty
                        // comment and keeps IsAccepted false.
                        if(indx >= 0)
                            moderateExam.ObjectiveQuestions[indx] = q with
                            {
                                IsModerated = true,
                                Comment = string.Empty,
                            };
                    }
                }
                
                var newE = moderateExam with
                {
                    LastModified = DateTimeOffset.UtcNow
                };

                moderateExam = newE;
                await ModerateExamDb.Update(moderateExam);
                
                // Setting _qns to an entry with IsModerated true makes the next render show only
                // the Reset button and a green border.
                _qns = newQ;
                
                Exam = moderateExam;
                
                break;
            case QuestionType.Theory:
                var idx2 = moderateExam.TheoryQuestions.FindIndex(p => p.QuestionId == id);
                if (idx2 < 0)
                {
                    WeakReferenceMessenger.Default.Send(new AlertModalModel
                    {
                        Title = "Question Reject Error",
                        Message = "Error getting exam. Kindly re-sync exam",
                        OkText = "Ok",
                    });
                    return;
                }

                var newQ2 = moderateExam.TheoryQuestions[idx2] with
                {
                    Comment = string.Empty,
                    IsAccepted = true,
                    IsModerated = true
                };

                moderateExam.TheoryQuestions[idx2] = newQ2;
                
                var hasDeps2 = moderateExam.TheoryQuestions.Where(p => p.HasDependent).ToList();
                if (hasDeps2.Count > 0)
                {
                    foreach (var q in hasDeps2)
                    {
                        var indx = moderateExam.TheoryQuestions.FindIndex(p => p.QuestionId == q.QuestionId);
                        if(indx >= 0)
                            moderateExam.TheoryQuestions[indx] = q with
                            {
                                IsModerated = true,
                                Comment = string.Empty,
                            };
                    }
                }
                
                var newE2 = moderateExam with
                {
                    LastModified = DateTimeOffset.UtcNow
                };

                moderateExam = newE2;
                await ModerateExamDb.Update(moderateExam);

                _qns = newQ2;

                Exam = moderateExam;
                // As with rejection, only the theory branch raises ExamChanged.
                await ExamChanged.InvokeAsync();
                break;
            default:
                return;
        }

        // Reached only after a successful objective or theory update. Every failure path returned
        // earlier without re-rendering.
        await InvokeAsync(StateHasChanged);
    }
}
