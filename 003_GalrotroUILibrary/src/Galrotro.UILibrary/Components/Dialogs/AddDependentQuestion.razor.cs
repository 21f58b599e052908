/*
 * A routed Blazor component that lets a signed-in user write or edit the main text of a question
 * that carries dependent questions. The Type route value decides whether it works on an objective
 * or a theory question. On initialization it looks up QuestionId in the matching local store; if
 * the question exists, its text fills the TinyMCE editor and the button label changes to modify.
 * Editor changes flow through MainQuestion into a preview pane that renders the text as raw
 * markup. Saving passes a model with HasDependent set to the store's Update, then broadcasts the
 * saved id through WeakReferenceMessenger.
 */
using static Galrotro.UILibrary.Components.Pages.Question.DependentQuestion;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using TinyMCE.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.Dialogs;

[Authorize]
[Route("/Dialogs/SelectDependentQuestion/{classId}/{subjectId}/{questionId}/{Type:int}")]
public class AddDependentQuestion : ComponentBase
{
    /// <summary>
    /// Backing field that is only written through the MainQuestion property, which keeps the
    /// preview in step with it.
    /// </summary>
    private string? _mainQuestion = string.Empty;
    /// <summary>
    /// Holds the id that was actually saved. It can be newly generated when the route id was empty,
    /// and it is the value broadcast after saving.
    /// </summary>
    private QuestionId _questionId;
    private string? _saveButton = "Save Dependent Question";
    private string? _previewText = "";

    private const string TinyMceSrc = "_content/ManagementUI/lib/tinymce/tinymce.js";
    private const string EditorConf = "configuration";

    private ElementReference _previewDiv;

    [Parameter] public ClassId ClassId { get; set; }

    [Parameter] public SubjectId SubjectId { get; set; }

    [Parameter] public QuestionId QuestionId { get; set; }

    [Parameter] public QuestionType Type { get; set; }


    /// <summary>
    /// Each assignment also copies the value into PreviewText, so the preview pane shows what the
    /// editor holds on the next render.
    /// </summary>
    private string? MainQuestion
    {
        get => _mainQuestion;
        set
        {
            PreviewText = value;
            _mainQuestion = value;
        }
    }

    private string? PreviewText
    {
        get
        {
            // Each read, including the one made while rendering, starts a scrollToBottom call on
            // the preview element without awaiting it, so the pane follows newly typed content.
            JavaScript.InvokeVoidAsync("scrollToBottom", _previewDiv);
            return _previewText;
        }
        set => _previewText = value;
    }

    /// <summary>
    /// Keeps the fieldset hidden until OnInitializedAsync has finished loading any existing
    /// question.
    /// </summary>
    private bool _isVisible;

    [Inject] private IJSRuntime JavaScript { get; set; } = null!;

    [Inject] private UserLocalData SessionVariables { get; set; } = null!;

    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;

    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;

    /// <summary>
    /// The render tree is written by hand. Blazor's diffing matches frames by their sequence
    /// numbers across renders, so each number must stay fixed for its position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddAttribute(1, "Visible", _isVisible);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "mt-2");
            content.OpenComponent<RadzenCard>(5);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenText>(7);
                card.AddAttribute(8, "TextStyle", TextStyle.Subtitle2);
                card.AddAttribute(9, "TagName", TagName.H5);
                card.AddAttribute(10, "Text", "Question");
                card.CloseComponent();

                card.OpenComponent<Editor>(12);
                card.AddAttribute(13, "ScriptSrc", TinyMceSrc);
                card.AddAttribute(14, "JsConfSrc", EditorConf);
                // This Value and the ValueChanged callback form the editor's two-way binding, and
                // every edit goes through MainQuestion, which also updates the preview.
                card.AddAttribute(15, "Value", MainQuestion);
                card.AddAttribute(16, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, new Action<string>(value => MainQuestion = value)));
                card.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(18, "div");
            content.AddAttribute(19, "class", "text-center mt-2");
            content.OpenComponent<RadzenCard>(20);
            content.AddAttribute(21, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenButton>(22);
                card.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDependentQuestion));
                card.AddAttribute(24, "Text", _saveButton);
                card.AddAttribute(25, "Icon", "save");
                card.AddAttribute(26, "ButtonStyle", ButtonStyle.Primary);
                card.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();

            content.AddMarkupContent(27, "<hr class=\"my-2\">");

            content.OpenElement(28, "div");
            content.AddAttribute(29, "class", "col-lg-12 col-md-12 mt-2 mb-3 pt-2");
            content.AddMarkupContent(30, "<p class=\"fw-bold\">Preview</p>");
            content.OpenElement(31, "div");
            content.AddAttribute(32, "id", "questionPreview");
            content.AddAttribute(33, "style", "overflow-y: auto; height: 100px;");
            content.AddElementReferenceCapture(34, reference => _previewDiv = reference);
            // The cast to MarkupString inserts the editor's HTML as markup instead of escaped
            // text.
            content.AddContent(35, (MarkupString)PreviewText!);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Type picks the store to query. A missing record yields null through ?., which leaves the
        // form in create mode with the Save label.
        var question = Type == QuestionType.Theory
            ? (await TheoryQuestionDb.SelectOne(p => p.Id == QuestionId))?.Question
            : (await QuestionDb.SelectOne(p => p.Id == QuestionId))?.Question;
        if (question is not null)
        {
            MainQuestion = question;
            _saveButton = "Modify Dependent Question";
        }

        // Set last, so the form appears only after any existing text has been loaded.
        _isVisible = true;
    }

    private async Task SaveDependentQuestion()
    {
        // When the text is null, empty or whitespace only, an alert model is sent through the
        // messenger instead, and nothing is stored or broadcast.
        if (string.IsNullOrWhiteSpace(MainQuestion))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Question Error", Message = "Question cannot be empty", OkText = "Ok"
            });
        }
        else
        {
            switch (Type)
            {
                case QuestionType.Objective:
                    // The route id is reused unless it equals QuestionId.Empty, in which case a
                    // new id is generated. The answer and the four options are filled with "..."
                    // placeholders.
                    var qt = new QuestionModel
                    {
                        Id = QuestionId != QuestionId.Empty ? QuestionId : QuestionId.New(),
                        LicenseId = SessionVariables.LicenseId,
                        UserId = SessionVariables.UserId,
                        HasDependent = true,
                        LastModified = DateTimeOffset.UtcNow,
                        Question = MainQuestion!,
                        ClassId = ClassId,
                        SubjectId = SubjectId,
                        TermId = SessionVariables.TermId,
                        DateEntered = DateTime.Now,
                        Answer = "...", Option1 = "...", Option2 = "...", Option3 = "...", Option4 = "...",
                    };
                    // Update is called for both new and existing ids. Afterwards the model's id is
                    // kept for the broadcast below.
                    await QuestionDb.Update(qt);
                    _questionId = qt.Id;
                    break;
                case QuestionType.Theory:
                    // This branch uses the same id rule as the objective branch but sets no answer
                    // or option fields.
                    var qt2 = new TheoryQuestionModel
                    {
                        Id = QuestionId != QuestionId.Empty ? QuestionId : QuestionId.New(),
                        LicenseId = SessionVariables.LicenseId,
                        UserId = SessionVariables.UserId,
                        HasDependent = true,
                        Question = MainQuestion,
                        ClassId = ClassId,
                        SubjectId = SubjectId,
                        TermId = SessionVariables.TermId,
                        DateEntered = DateTime.Now,
                    };
                    await TheoryQuestionDb.Update(qt2);
                    _questionId = qt2.Id;
                    break;
            }

            // Sent after either branch so that listeners learn which question the dependents
            // belong to. If Type matches neither case, _questionId keeps its earlier value.
            WeakReferenceMessenger.Default.Send(new DependentQnsViewModel
            {
                DependentId = _questionId
            });
        }
    }
}
