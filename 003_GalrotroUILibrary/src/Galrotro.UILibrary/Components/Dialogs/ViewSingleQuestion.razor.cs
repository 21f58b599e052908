/*
 * Shows one stored question read-only, either objective or theory depending on the Type route
 * value. OnInitializedAsync loads the question by Id from the matching store, along with the
 * question it depends on. It also checks whether any examination lists the question, and sets
 * _canModify from that. The render methods build the markup by hand from these fields. If the
 * question is missing, the page navigates back to the question list and broadcasts an alert
 * through WeakReferenceMessenger. After every render, the JavaScript function ProcessMath is
 * invoked on the elements marked previewMaths.
 */
using System.Runtime.CompilerServices;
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
using UIApplicationLayer;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using ButtonStyle = Radzen.ButtonStyle;
using ButtonSize = Radzen.ButtonSize;
using TextStyle = Radzen.Blazor.TextStyle;
using TagName = Radzen.Blazor.TagName;
using Variant = Radzen.Variant;

namespace Galrotro.UILibrary.Components.Dialogs;


[Authorize]
[Route("/Dialogs/ViewQuestion/{Id}/{Type}")]
public class ViewSingleQuestion : ComponentBase
{
    /// <summary>
    /// Holds the parent question of an objective question, loaded by its DependentQuestionId; its
    /// text is rendered above the question's own text.
    /// </summary>
    private QuestionModel? _dependQns;
    /// <summary>
    /// Theory counterpart of _dependQns, filled the same way from TheoryQuestionDb.
    /// </summary>
    private TheoryQuestionModel? _dependTheoryQns;
    private bool _isVisible;
    /// <summary>
    /// Starts as an empty model because Blazor renders once while OnInitializedAsync is still
    /// awaiting. The render methods read these models without null checks.
    /// </summary>
    private QuestionModel _question = new QuestionModel();
    private TheoryQuestionModel _theoryQuestion = new TheoryQuestionModel();
    /// <summary>
    /// Stays true until the examination lookup finishes. It then becomes false if any examination
    /// references the question, which hides the Modify button.
    /// </summary>
    private bool _canModify = true;

    [Inject] private ILocalDataAccess<ExaminationModel> ExamDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;
    /// <summary>
    /// Id and Type are bound from the two route segments. Id equal to QuestionId.Empty skips all
    /// loading and leaves the empty default models in place.
    /// </summary>
    [Parameter] public QuestionId Id { get; set; }
    [Parameter] public QuestionType Type { get; set; }


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole view sits inside one RadzenFieldset, whose content is produced by
        // RenderContent.
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 mt-3");
        builder.OpenComponent<RadzenCard>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderQuestionText);
        builder.CloseComponent();
        builder.CloseElement();

        // The four options appear only for objective questions that have no dependents.
        if (_question != null && !_question.HasDependent && Type == QuestionType.Objective)
        {
            // Each option gets its own region sequence, so the helper can reuse sequence numbers
            // from 0. Options 2 and 4 use Bootstrap classes d-block d-md-none, so their separator
            // only shows on small screens. On medium and wider screens, col-md-6 places two option
            // cards side by side.
            RenderOption(builder, 6, "my-2", "Option 1", _question.Option1, null);
            RenderOption(builder, 7, "d-block d-md-none my-2", "Option 2", _question.Option2, null);
            RenderOption(builder, 8, "my-2", "Option 3", _question.Option3, "p-1");
            RenderOption(builder, 9, "d-block d-md-none my-2", "Option 4", _question.Option4, null);
        }

        // The Modify button follows the same HasDependent rule, checked on the model that matches
        // Type. Whether it shows also depends on _canModify in RenderModifyButton.
        switch (Type)
        {
            case QuestionType.Objective:
                if (!_question.HasDependent)
                    RenderModifyButton(builder, 10, QuestionType.Objective);
                break;
            case QuestionType.Theory:
                if (!_theoryQuestion.HasDependent)
                    RenderModifyButton(builder, 11, QuestionType.Theory);
                break;
        }

        builder.CloseElement();
    }

    private void RenderQuestionText(RenderTreeBuilder builder)
    {
        RenderTitle(builder, 0, "Question");

        builder.OpenComponent<RadzenText>(1);
        builder.AddComponentParameter(2, "class", "previewMaths overflow-hidden");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
        {
            // The question text is cast to MarkupString, so it is inserted as raw HTML instead of
            // being encoded. Distinct sequence numbers 0 to 5 keep the objective and theory
            // branches apart in the diff.
            if (Type == QuestionType.Objective)
            {
                // When a dependent id is set, the parent question's text comes first, followed by
                // a line break. This reads _dependQns with the null-forgiving operator.
                if (_question.DependentQuestionId != QuestionId.Empty)
                {
                    text.AddContent(0, (MarkupString)_dependQns!.Question);
                    text.AddMarkupContent(1, "<br>");
                }
                text.AddContent(2, (MarkupString)_question.Question);
            }
            else if (Type == QuestionType.Theory)
            {
                if (_theoryQuestion.DependentQuestionId != QuestionId.Empty)
                {
                    text.AddContent(3, (MarkupString)_dependTheoryQns!.Question);
                    text.AddMarkupContent(4, "<br>");
                }
                text.AddContent(5, (MarkupString)_theoryQuestion.Question);
            }
        }));
        builder.CloseComponent();
    }

    private static void RenderTitle(RenderTreeBuilder builder, int sequence, string title)
    {
        // The region gives each title its own sequence scope. This lets the same helper be called
        // at different positions, such as 0 in RenderQuestionText and 4 inside option cards.
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", TextStyle.Subtitle2);
        builder.AddComponentParameter(2, "TagName", TagName.H5);
        builder.AddComponentParameter(3, "class", "fw-bold");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderOption(RenderTreeBuilder builder, int sequence, string separatorClass, string title, string option, string? buttonClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "hr");
        builder.AddAttribute(1, "class", separatorClass);
        builder.CloseElement();
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-6");
        builder.OpenComponent<RadzenCard>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(0, "div");
            card.AddAttribute(1, "class", "row");

            card.OpenElement(2, "div");
            card.AddAttribute(3, "class", "col-7");
            RenderTitle(card, 4, title);
            card.CloseElement();

            card.OpenElement(5, "div");
            card.AddAttribute(6, "class", "col-5");
            // The correct option is found by comparing the text of Answer with the option's text.
            // If two options carry identical text, both get the Answer badge.
            if (_question.Answer == option)
            {
                card.OpenComponent<RadzenButton>(7);
                card.AddComponentParameter(8, "Icon", "check_circle");
                if (buttonClass != null)
                    card.AddComponentParameter(9, "class", buttonClass);
                card.AddComponentParameter(10, "ButtonStyle", ButtonStyle.Success);
                card.AddComponentParameter(11, "Size", ButtonSize.ExtraSmall);
                // The badge is a disabled button, so it works only as a marker and not as a
                // control.
                card.AddComponentParameter(12, "Disabled", true);
                card.AddComponentParameter(13, "Text", "Answer");
                card.CloseComponent();
            }
            card.CloseElement();

            card.OpenElement(14, "div");
            card.AddAttribute(15, "class", "col-12 overflow-hidden");
            card.OpenComponent<RadzenText>(16);
            card.AddComponentParameter(17, "class", "previewMaths");
            card.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(0, (MarkupString)option)));
            card.CloseComponent();
            card.CloseElement();

            card.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderModifyButton(RenderTreeBuilder builder, int sequence, QuestionType type)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center col-12 mt-3");
        builder.OpenComponent<RadzenCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenButton>(0);
            // The callback captures the type passed in, which ModifyQuestion uses to choose the
            // edit route.
            card.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModifyQuestion(type)));
            card.AddComponentParameter(2, "Text", "Modify");
            card.AddComponentParameter(3, "Icon", "edit");
            card.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Info);
            // The button is still rendered but controlled by Visible, so it disappears when an
            // examination already uses the question.
            card.AddComponentParameter(5, "Visible", _canModify);
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // This runs after every render, not only the first. Math is therefore processed again
        // after the data loaded in OnInitializedAsync triggers a new render.
        await JavaScript.InvokeVoidAsync("ProcessMath");
    }

    protected override async Task OnInitializedAsync()
    {
        if (Id != QuestionId.Empty)
        {
            if (Type == QuestionType.Objective)
            {
                // Objective questions come from QuestionDb; the dependent lookup and the
                // examination check follow only after the question itself is found.
                var question = await QuestionDb.SelectOne(p => p.Id == Id);
                if (question == null)
                {
                    // The early return leaves the default models and _isVisible unchanged.
                    NavManager.NavigateTo("Question/ViewQuestion");
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                    {
                        Message = "Error getting Question. kindly try again",
                        AllowClose = true,
                        AlertStyle = AlertStyle.Info,
                        Variant = Variant.Filled
                    });
                    return;
                }
                _question = question;
                var dependQns = await QuestionDb.SelectOne(p => p.Id == _question.DependentQuestionId);
                _dependQns = dependQns;
                // Scans examinations for one whose Questions include this question's Id. Any match
                // is enough to set _canModify to false.
                var exam = await ExamDb.SelectOne(p => p.Questions
                    .Select(a => a.QuestionId).Any(q => q == question.Id));
                _canModify = exam == null;
            }
            else if (Type == QuestionType.Theory)
            {
                // Same sequence as the objective branch, but using TheoryQuestionDb for both the
                // question and its dependent.
                var question2 = await TheoryQuestionDb.SelectOne(p => p.Id == Id);
                if (question2 == null)
                {
                    NavManager.NavigateTo("Question/ViewQuestion");
                    WeakReferenceMessenger.Default.Send(new AlertDisplayModel()
                    {
                        Message = "Error getting Question. kindly try again",
                        AllowClose = true,
                        AlertStyle = AlertStyle.Info,
                        Variant = Variant.Filled
                    });
                    return;
                }
                _theoryQuestion = question2;
                var dependQns = await TheoryQuestionDb.SelectOne(p => p.Id == _theoryQuestion.DependentQuestionId);
                _dependTheoryQns = dependQns;
                var exam = await ExamDb.SelectOne(p => p.Questions
                    .Select(a => a.QuestionId).Any(q => q == question2.Id));
                _canModify = exam == null;
            }
        }

        _isVisible = true;
    }

    private void ModifyQuestion(QuestionType type)
    {
        // Objective questions go to Question/Modify/{Id} and theory questions to
        // Question/ModifyTheory/{Id}. Any other type leaves the middle segment empty.
        NavManager.NavigateTo(
            $"Question/{type switch { QuestionType.Objective => "Modify", QuestionType.Theory => "ModifyTheory", _ => null }}/{Id.Value}");
    }
}
