/*
 * Code-behind for a page that adds a four-option question, modifies an existing one, or adds a
 * dependent question under a main question. The route template that matched decides which of QnsId
 * and MainQnsId is set. On initialization it loads terms, classes and subjects, then either fills
 * the fields from the stored question or takes class and subject from the main question. Each text
 * property setter copies its value into PreviewText, which rewrites chemistry tags for the
 * preview. AddQuestion validates the input, stores the chosen option's text as Answer, and then
 * either updates the record or inserts a new one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Question;

[Authorize]
[Route("/Question/Add")]
[Route("/Question/Modify/{qnsId:guid}")]
[Route("/Question/AddDependent/{mainQnsId:guid}")]
[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
public partial class Question : ComponentBase
{
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;
    [Inject] private IClientServerSynchronization Sync { get; set; } = null!;
    [Inject] private ILocalDataAccess<TermModel> TermDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<SubjectModel> SubjectDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<SchoolClassesModel> ClassDb { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;
    /// <summary>
    /// Set only by the Modify route; it stays Guid.Empty on the other routes, and that sends
    /// OnInitializedAsync down the add path.
    /// </summary>
    [Parameter] public Guid QnsId { get; set; }
    /// <summary>
    /// Set only by the AddDependent route; a non-empty value makes the page inherit class and
    /// subject from that question.
    /// </summary>
    [Parameter] public Guid MainQnsId { get; set; }

    private List<SubjectModel> _subjectList = new();
    private List<SchoolClassesModel> _classList = new();
    private List<TermModel> _termList = new();
    private QuestionId _mainQuestionId = QuestionId.Empty;
    /// <summary>
    /// True unless the question, all four options and the answer are non-blank; it is recomputed
    /// after every render and whenever Answer is set.
    /// </summary>
    private bool _disabledActionButton;
    private const string TinyMceSrc = "_content/ManagementUI/lib/tinymce/tinymce.min.js";
    private const string EditorConf = "configuration";
    private string _ans = string.Empty;
    private string _option1 = string.Empty;
    private string _option2 = string.Empty;
    private string _option3 = string.Empty;
    private string _option4 = string.Empty;
    private string _mainQuestion = string.Empty;
    /// <summary>
    /// Holds the text of whichever field was edited last, after the chem-tag rewrite.
    /// </summary>
    private string _previewText = "";
    private ClassId _selectedClass = ClassId.Empty;
    private SubjectId _selectedSubject = SubjectId.Empty;
    private string _titleText = "Add Question";
    /// <summary>
    /// Non-null only when the Modify route found a record, and AddQuestion then builds on that
    /// record instead of creating a new one.
    /// </summary>
    private QuestionModel? _question;
    private ElementReference _previewDiv;
    private QuestionId _dependentQuestionId = QuestionId.Empty;
    /// <summary>
    /// Answer holds one of these four tokens rather than option text, and the token is turned back
    /// into option text when saving.
    /// </summary>
    private const string AnswerOption1 = "Option1";
    private const string AnswerOption2 = "Option2";
    private const string AnswerOption3 = "Option3";
    private const string AnswerOption4 = "Option4";
    private long _totalQuestionsCount;
    private ElementReference _questionArea;
    
    protected override async Task OnInitializedAsync()
    {
        // Each predicate matches every row with a non-empty id, so up to 5000 rows of each kind
        // are loaded.
        _termList = await TermDb.Select(p=>p.Id != TermId.Empty, limit:5000);
        _classList = await ClassDb.Select(p => p.Id != ClassId.Empty, limit:5000);
        _subjectList = await SubjectDb.Select(p => p.Id != SubjectId.Empty, limit:5000);
        
        if (QnsId != Guid.Empty)
        {
            var questionId = new QuestionId(QnsId);
            _question = await QuestionDb.SelectOne(p => p.Id == questionId);
            if (_question != null)
            {
                _selectedClass = _question.ClassId;
                _selectedSubject = _question.SubjectId;
                // This count leaves out questions that have HasDependent set.
                _totalQuestionsCount = await QuestionDb.SearchCount(p => p.ClassId == _selectedClass && p.SubjectId == _selectedSubject &&
                                                                         p.HasDependent == false);
                // Each assignment goes through a property setter and overwrites PreviewText, so
                // after this sequence the preview shows Option4.
                MainQuestion = _question.Question;
                Option1 = _question.Option1;
                Option2 = _question.Option2;
                Option3 = _question.Option3;
                Option4 = _question.Option4;
                // The stored answer is text, so it is matched against the options in order to
                // recover a token; for example, an answer equal to Option2 gives "Option2", and
                // text that matches no option falls through to "Option4".
                Answer = _question.Answer == _question.Option1 ? AnswerOption1 :
                    _question.Answer == _question.Option2 ? AnswerOption2 :
                    _question.Answer == _question.Option3 ? AnswerOption3 : AnswerOption4;
                var r = _subjectList.FirstOrDefault(p => p.Id == _selectedSubject);
                // The title uses the first active term, not the term stored on the question.
                var term = _termList.FirstOrDefault(p => p.IsActive);
                var c = _classList.FirstOrDefault(p => p.Id == _selectedClass);
                _titleText = $"Modify Question ({c?.ClassName} - {r?.SubjectName} - {term?.TermName} Term)";
            }
        }

        if (MainQnsId != Guid.Empty)
        {
            _mainQuestionId = new QuestionId(MainQnsId);
            var mainQuestion = await QuestionDb.SelectOne(p => p.Id == _mainQuestionId);
            if (mainQuestion == null)
            {
                // If the main question is missing, the page navigates away and returns, so the
                // fields stay empty.
                NavManager.NavigateTo($"Question/DependentQns", false);
                return;
            }
            _selectedClass = mainQuestion.ClassId;
            _selectedSubject = mainQuestion.SubjectId;
            // Copied into DependentQuestionId when AddQuestion builds a new model, and that
            // decides where it navigates after inserting.
            _dependentQuestionId = mainQuestion.Id;
            _totalQuestionsCount = await QuestionDb.SearchCount(p => p.ClassId == _selectedClass && p.SubjectId == _selectedSubject &&
                                                                     p.HasDependent == false);
            var r = _subjectList.FirstOrDefault(p => p.Id == _selectedSubject);
            var term = _termList.FirstOrDefault(p => p.IsActive);
            var c = _classList.FirstOrDefault(p => p.Id == _selectedClass);
            _titleText = $"Add Dependent Question ({c?.ClassName} - {r?.SubjectName} - {term?.TermName} Term)";
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Because this runs after rendering, a changed value shows up only at the next render.
        if (!string.IsNullOrWhiteSpace(MainQuestion) && !string.IsNullOrWhiteSpace(Option1) &&
            !string.IsNullOrWhiteSpace(Option2) && !string.IsNullOrWhiteSpace(Option3) && !string.IsNullOrWhiteSpace(Option4) && !string.IsNullOrWhiteSpace(Answer))
        {
            _disabledActionButton = false;
        }
        else
        {
            _disabledActionButton = true;
        }
        base.OnAfterRender(firstRender);
    }
    
    private string Answer
    {
        get => _ans;
        set
        {
            // The field is stored first so that the Answer getter used in the check below sees the
            // new value.
            _ans = value;
            if (!string.IsNullOrWhiteSpace(MainQuestion) && !string.IsNullOrWhiteSpace(Option1) &&
                !string.IsNullOrWhiteSpace(Option2) && !string.IsNullOrWhiteSpace(Option3) &&
                !string.IsNullOrWhiteSpace(Option4) && !string.IsNullOrWhiteSpace(Answer))
            {
                _disabledActionButton = false;
            }
            else
            {
                _disabledActionButton = true;
            }
        }
    }

    private string MainQuestion
    {
        get => _mainQuestion;
        set
        {
            // Every text setter copies its value into PreviewText, so the preview follows
            // whichever field changed last.
            PreviewText = value;
            _mainQuestion = value;
        }
    }

    private string Option1
    {
        get => _option1;
        set
        {
            PreviewText = value;
            _option1 = value;
        }
    }

    private string Option2
    {
        get => _option2;
        set
        {
            PreviewText = value;
            _option2 = value;
        }
    }

    private string Option3
    {
        get => _option3;
        set
        {
            PreviewText = value;
            _option3 = value;
        }
    }

    private string Option4
    {
        get => _option4;
        set
        {
            PreviewText = value;
            _option4 = value;
        }
    }

    private string PreviewText
    {
        get
        {
            // Each read of PreviewText starts a scrollToBottom call on the preview element without
            // awaiting it.
            JavaScript.InvokeVoidAsync("scrollToBottom", _previewDiv);
            return _previewText;
        }
        set
        {
            // For example, "[chem]H2O[/chem]" becomes "[math]\ce{H2O}[/math]"; other text passes
            // through unchanged.
            string textToConvert = value.Replace("[chem]", "[math]\\ce{").Replace("[/chem]", "}[/math]");
            _previewText = textToConvert;
        }
    }
    
    private async Task AddQuestion()
    {
        // On modification the loaded record is copied with the edited texts and keeps its Id,
        // class, subject and term; the Id test below separates update from insert.
        var qns = _question != null ? _question with {Question = MainQuestion, Option1 = Option1, Option2 = Option2, 
            Option3 = Option3, Option4 = Option4}:
            new QuestionModel
        {
            LicenseId = SessionVariables.LicenseId,
            UserId = SessionVariables.UserId, Question = MainQuestion, ClassId = _selectedClass, SubjectId = _selectedSubject, DateEntered = DateTime.Now,
            HasDependent = false, IsSynchronize = false, Option1 = Option1, Option2 = Option2, Option3 = Option3, Option4 = Option4,
            DependentQuestionId = _dependentQuestionId
        };
        // The checks run in order: blanks, duplicate options, answer token, active term. Each
        // failure sends an AlertModalModel message and returns without saving.
        if (string.IsNullOrWhiteSpace(qns.Question) || string.IsNullOrWhiteSpace(qns.Option1) || 
            string.IsNullOrWhiteSpace(qns.Option2) || string.IsNullOrWhiteSpace(qns.Option3) ||
            string.IsNullOrWhiteSpace(qns.Option4))
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Empty Question or Options", Message = "Question or All Options cannot be empty",
                OkText = "Ok"
            });
            return;
        }
        // All six option pairs are compared with exact string equality, so "Paris" and "paris"
        // count as different.
        if (qns.Option1 == qns.Option2 || qns.Option1 == qns.Option3 || qns.Option1 == qns.Option4 ||
            qns.Option2 == qns.Option3 || qns.Option2 == qns.Option4 || qns.Option3 == qns.Option4)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Duplicate Option", Message = "Two (2) Options cannot contain the same data",
                OkText = "Ok"
            });
            return;
        }
        
        if (Answer != AnswerOption1 && Answer != AnswerOption2 && Answer != AnswerOption3 && Answer != AnswerOption4)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Answer Not Selected", Message = "Kindly select which option is the answer",
                OkText = "Ok"
            });
            return;
        }
        // An active term is required on both paths, although only the insert path stores it.
        var term = _termList.FirstOrDefault(p => p.IsActive);
        if (term == null)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Term Not Set", Message = "Error getting active Term",
                OkText = "Ok"
            });
            return;
        }
        if (qns.Id != QuestionId.Empty)
        {
            // The token becomes the matching option's text, and IsSynchronize is reset to false on
            // the updated copy.
            var qns2 = qns with
            {
                Answer = Answer switch
                {
                    AnswerOption1 => qns.Option1,
                    AnswerOption2 => qns.Option2,
                    AnswerOption3 => qns.Option3,
                    _ => qns.Option4
                },
                IsSynchronize = false
            };
            var response = await QuestionDb.Update(qns2, nameof(AddQuestion));
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "Question Modified successfully.", AllowClose = true, AlertStyle = AlertStyle.Success, Variant = Variant.Filled
            });
            // After an update the page navigates to the question view, passing the objective
            // question type as an integer.
            NavManager.NavigateTo($"/Question/ViewQuestion/{(int)UIApplicationLayer.Models.QuestionType.Objective}", false, false);
            return;
        }

        // A new record gets a fresh Id and the active term's Id, and DateEntered is set again
        // here.
        qns = qns with
        {
            Id = QuestionId.New(), TermId = term.Id, DateEntered = DateTime.Now, Answer = Answer switch
            {
                AnswerOption1 => qns.Option1, AnswerOption2 => qns.Option2, AnswerOption3 => qns.Option3,
                _ => qns.Option4
            }, HasDependent = false, IsSynchronize = false
        };
        // The duplicate lookup needs an exact match on the question, all four options in the same
        // positions, and the answer; the same options in another order are not caught.
        var qnsExist =
            await QuestionDb.SelectOne(p => p.Question == qns.Question && p.Option1 == qns.Option1 && p.Option2 == qns.Option2 && p.Option3 == qns.Option3 && 
                                            p.Option4 == qns.Option4 && p.Answer == qns.Answer);
        if (qnsExist != null)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel
            {
                Title = "Question Exist", Message = "Question already exist",
                OkText = "Ok"
            });
            // On a duplicate the page is refreshed.
            NavManager.Refresh();
            return;
        }

        // A dependent question is inserted, and the page then navigates to the list for its main
        // question instead of staying here.
        if (qns.DependentQuestionId != QuestionId.Empty)
        {
            await QuestionDb.Insert(qns, nameof(AddQuestion));
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            {
                Message = "Dependent question added successfully", AllowClose = true, AlertStyle = AlertStyle.Success, Variant = Variant.Filled
            });
            NavManager.NavigateTo($"Question/DependentQns/{qns.DependentQuestionId}/100", false, false);
            return;
        }
        await QuestionDb.Insert(qns, nameof(AddQuestion));
        WeakReferenceMessenger.Default.Send(new AlertDisplayModel
        {
            Message = "Question Added successfully", AllowClose = true, AlertStyle = AlertStyle.Success, Variant = Variant.Filled
        });
        // For a normal add the page stays open for the next entry: it scrolls to the question area
        // and clears the fields.
        await JavaScript.InvokeVoidAsync("scrollToTop", _questionArea);
        
        // Clearing through the properties also empties PreviewText, because MainQuestion is set
        // last, and leaves Answer blank, which disables the action button.
        Answer = string.Empty;
        Option1 = string.Empty;
        Option2 = string.Empty;
        Option3 = string.Empty;
        Option4 = string.Empty;
        MainQuestion = string.Empty;
        // Unlike the count at initialization, this one does not leave out questions with
        // HasDependent set.
        _totalQuestionsCount = await QuestionDb.SearchCount(p => p.ClassId == _selectedClass && p.SubjectId == _selectedSubject);
    }

    private async Task SubjectSelectorChanged()
    {
        // Recounts questions for the current _selectedClass and _selectedSubject, with the same
        // filter as after an insert.
        _totalQuestionsCount = await QuestionDb.SearchCount(p => p.ClassId == _selectedClass && p.SubjectId == _selectedSubject);
    }
}
