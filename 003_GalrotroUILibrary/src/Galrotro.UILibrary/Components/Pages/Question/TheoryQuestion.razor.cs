/*
 * Blazor page where a signed-in user adds a theory question, edits a stored one, or adds a
 * dependent question under a main question, writing text in a TinyMCE editor with a live HTML
 * preview. OnInitializedAsync reads the route Guids before the first render and fills the selected
 * class and subject, the loaded question or the main question id, and the question count. The
 * render tree shows a class/subject selector until both are chosen, then the editor, save button
 * and preview. AddQuestion reads that same state to update the loaded question or insert a new one
 * in the local store, then alerts through the messenger and navigates or clears the form.
 */
using System.Linq.Expressions;
using Galrotro.UILibrary.Components.AAAComponent;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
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
using static CommonLibrary.Processor.Functions;

namespace Galrotro.UILibrary.Components.Pages.Question;

/// <summary>
/// A route with no parameter adds a question, qnsId edits one and mainQnsId adds a dependent; route
/// values bind to QnsId and MainQnsId, and a parameter the route lacks stays Guid.Empty.
/// </summary>
[Authorize]
[Route("/Question/AddTheory")]
[Route("/Question/ModifyTheory/{qnsId:guid}")]
[Route("/Question/AddDependentTheory/{mainQnsId:guid}")]
public class TheoryQuestion : ComponentBase
{
    /// <summary>
    /// Backing field for MainQuestion; empty until a question is loaded or typed.
    /// </summary>
    private string _mainQuestion = string.Empty;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; }

    [Inject]
    private NavigationManager NavManager { get; set; }

    [Inject]
    private UserLocalData SessionVariables { get; set; }

    [Inject]
    private DialogService DialogService { get; set; }

    [Parameter]
    public Guid QnsId { get; set; }

    [Parameter]
    public Guid MainQnsId { get; set; }

    /// <summary>
    /// The setter also copies the text into PreviewText, so the editor, loaded text and the
    /// clearing after an insert all show in the preview on the next render.
    /// </summary>
    private string MainQuestion
    {
        get => _mainQuestion;
        set
        {
            PreviewText = value;
            _mainQuestion = value;
        }
    }

    /// <summary>
    /// Count shown in the card header; set on load, on subject change and after an insert.
    /// </summary>
    private long _totalQuestionsCount;

    /// <summary>
    /// Non-empty only on the dependent route; it makes the button read "Add As Dependent".
    /// </summary>
    private QuestionId _mainQuestionId;
    /// <summary>
    /// Script path handed to the TinyMCE Editor; EditorConf is passed as its JsConfSrc.
    /// </summary>
    private const string TinyMceSrc = "_content/ManagementUI/lib/tinymce/tinymce.js";

    private const string EditorConf = "configuration";

    /// <summary>
    /// Class and subject must both be non-empty before the editor is rendered instead of the
    /// selector.
    /// </summary>
    private ClassId _selectedClass = ClassId.Empty;
    private SubjectId _selectedSubject = SubjectId.Empty;
    /// <summary>
    /// Non-null only when the edit route found a stored question; AddQuestion then copies it with
    /// the new text instead of building a new model.
    /// </summary>
    private TheoryQuestionModel? _question;
    private string _previewText = "";

    /// <summary>
    /// Each read asks the browser's scrollToBottom on the preview div, so the preview scrolls every
    /// time the render tree reads the text.
    /// </summary>
    private string PreviewText
    {
        get
        {
            JavaScript.InvokeVoidAsync("scrollToBottom", _previewDiv);
            return _previewText;
        }
        set => _previewText = value;
    }

    /// <summary>
    /// Filled by the element reference capture on the preview div once it has rendered.
    /// </summary>
    ElementReference _previewDiv;
    /// <summary>
    /// Set only on the dependent route to the main question's Id and copied into
    /// DependentQuestionId of a new model.
    /// </summary>
    private QuestionId _dependentQuestionId;
    ElementReference _questionArea;

    /// <summary>
    /// Render tree built by hand; the sequence numbers are fixed literals so Blazor's diff can
    /// match frames between renders, and each must stay unique and constant when the markup
    /// changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // For example, the edit route sets class and subject during load, so the selector is
        // skipped and the editor shows at once.
        var isSelected = _selectedClass != ClassId.Empty && _selectedSubject != SubjectId.Empty;

        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "Add Theory Questions");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(fieldset =>
        {
            fieldset.OpenElement(3, "div");
            fieldset.AddAttribute(4, "class", "row col-12 g-0 g-md-2");
            // A null attribute value is omitted by Blazor, so the fixed-height scroll style
            // applies only once the editor is shown.
            fieldset.AddAttribute(5, "style", isSelected ? "height: 60vh; overflow-y: auto" : null);
            if (!isSelected)
            {
                fieldset.OpenElement(6, "div");
                fieldset.AddAttribute(7, "class", "row col-12 g-0 g-md-2");
                // Class and subject are two-way bound to the fields; SubjectEventChanged refreshes
                // the count, and once both are set the next render swaps the selector for the
                // editor.
                fieldset.OpenComponent<ClassSubjectSelector>(8);
                fieldset.AddComponentParameter(9, "IsTeacherSubject", true);
                fieldset.AddComponentParameter(10, "SubjectEventChanged",
                    EventCallback.Factory.Create<SubjectId>(this, SubjectSelectorChanged));
                fieldset.AddComponentParameter(11, "CssClass", "col-12 col-md-6 mt-2 mb-md-0 mb-2");
                fieldset.AddComponentParameter(12, "Class", _selectedClass);
                fieldset.AddComponentParameter(13, "ClassChanged",
                    EventCallback.Factory.Create<ClassId>(this, value => _selectedClass = value));
                fieldset.AddComponentParameter(14, "Subject", _selectedSubject);
                fieldset.AddComponentParameter(15, "SubjectChanged",
                    EventCallback.Factory.Create<SubjectId>(this, value => _selectedSubject = value));
                fieldset.CloseComponent();
                fieldset.CloseElement();
            }

            if (isSelected)
            {
                fieldset.OpenComponent<RadzenCard>(16);
                fieldset.AddComponentParameter(17, "class", "col-12");
                fieldset.AddComponentParameter(18, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(19, "div");
                    card.AddAttribute(20, "class", "row g-0 m-0 p-0");

                    // Two header versions; Bootstrap display classes show the first on medium
                    // screens and up and the second on smaller ones, the same for the totals
                    // below.
                    card.OpenElement(21, "div");
                    card.AddAttribute(22, "class", "col-10 d-none d-md-block");
                    card.OpenComponent<RadzenText>(23);
                    card.AddComponentParameter(24, "TextStyle", TextStyle.Subtitle2);
                    card.AddComponentParameter(25, "class", "fw-bold");
                    card.AddComponentParameter(26, "TagName", TagName.H5);
                    card.AddComponentParameter(27, "Text", "Question");
                    card.CloseComponent();
                    card.CloseElement();

                    card.OpenElement(28, "div");
                    card.AddAttribute(29, "class", "col-8 d-block d-md-none");
                    card.OpenComponent<RadzenText>(30);
                    card.AddComponentParameter(31, "TextStyle", TextStyle.Subtitle2);
                    card.AddComponentParameter(32, "class", "fw-bold");
                    card.AddComponentParameter(33, "TagName", TagName.H5);
                    card.AddComponentParameter(34, "Text", "Question");
                    card.CloseComponent();
                    card.CloseElement();

                    card.OpenElement(35, "div");
                    card.AddAttribute(36, "class", "col-2 text-end fw-bold d-none d-md-block");
                    card.AddContent(37, "Total Qns: ");
                    card.AddContent(38, _totalQuestionsCount);
                    card.CloseElement();

                    card.OpenElement(39, "div");
                    card.AddAttribute(40, "class", "col-4 text-end fw-bold d-block d-md-none");
                    card.AddContent(41, "Total: ");
                    card.AddContent(42, _totalQuestionsCount);
                    card.CloseElement();

                    card.OpenElement(43, "div");
                    card.AddAttribute(44, "class", "col-12");
                    // ValueChanged goes through the MainQuestion setter, so every keystroke also
                    // updates the preview text.
                    card.OpenComponent<Editor>(45);
                    card.AddComponentParameter(46, "ScriptSrc", TinyMceSrc);
                    card.AddComponentParameter(47, "JsConfSrc", EditorConf);
                    card.AddComponentParameter(48, "ClassName", "previewarea");
                    card.AddComponentParameter(49, "Value", MainQuestion);
                    card.AddComponentParameter(50, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => MainQuestion = value));
                    card.CloseComponent();
                    card.CloseElement();

                    card.CloseElement();
                }));
                fieldset.CloseComponent();

                fieldset.OpenElement(51, "div");
                fieldset.AddAttribute(52, "class", "col-12 mt-4 text-end pe-2");
                fieldset.OpenComponent<RadzenButton>(53);
                fieldset.AddComponentParameter(54, "Click",
                    EventCallback.Factory.Create<MouseEventArgs>(this, AddQuestion));
                // Dependent mode takes priority over edit mode; otherwise the button adds a new
                // question.
                fieldset.AddComponentParameter(55, "Text",
                    _mainQuestionId != QuestionId.Empty ? "Add As Dependent" :
                    _question != null ? "Modify Question" : "Add Question");
                fieldset.AddComponentParameter(56, "Icon", "add_circle_outline");
                fieldset.AddComponentParameter(57, "ButtonStyle", ButtonStyle.Primary);
                // Disabled while the text is empty or whitespace; AddQuestion repeats the check
                // before saving.
                fieldset.AddComponentParameter(58, "Disabled", string.IsNullOrWhiteSpace(MainQuestion));
                fieldset.CloseComponent();
                fieldset.CloseElement();
            }

            fieldset.CloseElement();

            if (isSelected)
            {
                fieldset.OpenComponent<RadzenCard>(59);
                fieldset.AddComponentParameter(60, "class", "col-lg-12 col-md-12 mt-2 mb-3 pt-2");
                fieldset.AddComponentParameter(61, "ChildContent", (RenderFragment)(card =>
                {
                    card.AddMarkupContent(62, "<p class=\"fw-bold\">Preview</p>");
                    card.OpenElement(63, "div");
                    card.AddAttribute(64, "id", "questionPreview");
                    card.AddAttribute(65, "style", "overflow-y: auto; height: 100px;");
                    card.AddElementReferenceCapture(66, value => _previewDiv = value);
                    // The editor's HTML is cast to MarkupString, so it renders as markup rather
                    // than as encoded text.
                    card.AddContent(67, (MarkupString)PreviewText);
                    card.CloseElement();
                }));
                fieldset.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Edit route: loads the question and copies its class, subject and text; if none is found
    /// _question stays null and the page acts as an add page with the selector. Dependent route:
    /// loads the main question or leaves the page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (QnsId != Guid.Empty)
        {
            var questionId = new QuestionId(QnsId);
            _question = await TheoryQuestionDb.SelectOne(p => p.Id == questionId);
            if (_question != null)
            {
                _selectedClass = _question.ClassId;
                _selectedSubject = _question.SubjectId;

                // Counts only questions of this class and subject whose HasDependent is false.
                _totalQuestionsCount = await TheoryQuestionDb.SearchCount(p =>
                    p.ClassId == _selectedClass && p.SubjectId == _selectedSubject && p.HasDependent == false);
                MainQuestion = _question.Question;
            }
        }

        if (MainQnsId != Guid.Empty)
        {
            _mainQuestionId = new QuestionId(MainQnsId);
            var cls = await TheoryQuestionDb.SelectOne(p => p.Id == _mainQuestionId);
            if (cls == null)
            {
                // The return skips setting class, subject and count when the main question does
                // not exist.
                NavManager.NavigateTo($"Question/DependentQns/{(int)QuestionType.Theory}");
                return;
            }

            _selectedClass = cls.ClassId;
            _selectedSubject = cls.SubjectId;
            _dependentQuestionId = cls.Id;

            _totalQuestionsCount = await TheoryQuestionDb.SearchCount(p =>
                p.ClassId == _selectedClass && p.SubjectId == _selectedSubject && p.HasDependent == false);
        }
    }

    /// <summary>
    /// Runs after the selector's subject change; it reads the fields set by the bound ClassChanged
    /// and SubjectChanged callbacks and counts every question for that class and subject.
    /// </summary>
    private async Task SubjectSelectorChanged()
    {
        _totalQuestionsCount = await TheoryQuestionDb.SearchCount(p =>
            p.ClassId == _selectedClass && p.SubjectId == _selectedSubject);
    }

    /// <summary>
    /// Validates the text, then either updates an edited question or inserts a new one after an
    /// optional duplicate check, and finally alerts and navigates or resets the editor.
    /// </summary>
    private async Task AddQuestion()
    {
        // The edited copy keeps the stored Id, which sends it down the update branch; a new model
        // carries the current license, user, class, subject and dependent link.
        var qns = _question != null
            ? _question with
            {
                Question = MainQuestion
            }
            : new TheoryQuestionModel()
            {
                LicenseId = SessionVariables.LicenseId,
                UserId = SessionVariables.UserId,
                Question = MainQuestion,
                ClassId = _selectedClass,
                SubjectId = _selectedSubject,
                DateEntered = DateTime.Now,
                HasDependent = false,
                IsSynchronize = false,
                DependentQuestionId = _dependentQuestionId
            };

        // Sends the alert modal and stops, so neither update nor insert runs.
        if (string.IsNullOrWhiteSpace(qns.Question))
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertModalModel()
            {
                Title = "Empty Question",
                Message = "Question cannot be empty",
                OkText = "Ok"
            });
            return;
        }


        // A record that already has an Id is updated in place and marked not synchronized before
        // leaving for the theory question list.
        if (qns.Id != QuestionId.Empty)
        {
            var upqns = qns with
            {
                IsSynchronize = false
            };
            await TheoryQuestionDb.Update(upqns);
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Question Modified successfully.",
                AllowClose = true,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled
            });
            NavManager.NavigateTo($"/Question/ViewQuestion/{(int)QuestionType.Theory}");
            return;
        }


        // Id and TermId are given only here, after the update branch, so only new questions
        // receive them.
        qns = qns with
        {
            Id = QuestionId.New(),
            TermId = SessionVariables.TermId,
            DateEntered = DateTime.Now,
            HasDependent = false,
            IsSynchronize = false
        };

        //Check question if already exist
        if (await TheoryQuestionDb
                .SelectOne(p => p.Question == qns.Question, Functions.GetIncludes<TheoryQuestionModel>(p => p.Id)) !=
            null)
        {
            // The result is true only when Save is pressed; No, Esc, the overlay or the close
            // button leave it not true, and the insert is skipped.
            var result = await DialogService.Confirm("Similar Question already exist. Do you wish to Continue?",
                "Question Exist", new ConfirmOptions
                {
                    Resizable = false,
                    Draggable = false,
                    CloseDialogOnEsc = true,
                    CloseDialogOnOverlayClick = true,
                    ShowClose = true,
                    ShowTitle = true,
                    CancelButtonText = "No",
                    OkButtonText = "Save"
                });
            if (result != true)
                return;
        }

        await TheoryQuestionDb.Insert(qns);
        // A dependent insert goes to the main question's dependent list; an ordinary insert stays
        // on the page for the next question.
        if (qns.DependentQuestionId != QuestionId.Empty)
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Dependent question added successfully",
                AllowClose = true,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled
            });
            NavManager.NavigateTo($"Question/DependentQns/{qns.DependentQuestionId}/{(int)QuestionType.Theory}");
        }
        else
        {
            _ = WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
            {
                Message = "Question Added successfully",
                AllowClose = true,
                AlertStyle = AlertStyle.Success,
                Variant = Variant.Filled
            });
            // Clearing MainQuestion through its setter empties the editor and the preview
            // together.
            await JavaScript.InvokeVoidAsync("scrollToTop", _questionArea);
            MainQuestion = string.Empty;

            // Recounts every question for the class and subject so the header shows the new total.
            _totalQuestionsCount = await TheoryQuestionDb.SearchCount(p =>
                p.ClassId == _selectedClass && p.SubjectId == _selectedSubject);
        }
    }
}
