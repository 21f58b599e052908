/*
 * Shows a page for browsing questions of one type, objective or theory, for a class and subject
 * the teacher chooses. The class and subject selector writes its choices into two fields, and the
 * page passes those fields to whichever display component the current Type selects. OnInitialized
 * normalises Type from the route and sets the Show Theory switch to match. Toggling the switch
 * calls TheoryChecked, which changes Type and re-renders the page with the other display.
 */
using System.Linq.Expressions;
using Galrotro.UILibrary.Components.AAAComponent;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Question;

[Authorize]
[Route("/Question/ViewQuestion")]
[Route("/Question/ViewQuestion/{Type:int}")]
public class ViewQuestion : ComponentBase
{
    [Parameter] public QuestionType Type { get; set; }

    /// <summary>
    /// The selector's change callbacks fill these fields, and each render passes them to the
    /// display component.
    /// </summary>
    private ClassId _classId;
    private SubjectId _subjectId;
    private bool _isTheory;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddComponentParameter(1, "Text", "View " + Type.DisplayName() + " Questions");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "row");

            content.OpenComponent<ClassSubjectSelector>(5);
            content.AddComponentParameter(6, "IsTeacherSubject", true);
            content.AddComponentParameter(7, "CssClass", "col-md-5 mt-2 mt-md-0");
            content.AddComponentParameter(8, "Class", _classId);
            content.AddComponentParameter(9, "ClassChanged",
                EventCallback.Factory.Create<ClassId>(this, value => _classId = value));
            content.AddComponentParameter(10, "Subject", _subjectId);
            content.AddComponentParameter(11, "SubjectChanged",
                EventCallback.Factory.Create<SubjectId>(this, value => _subjectId = value));
            content.CloseComponent();

            content.AddMarkupContent(12, "<hr class=\"d-sm-none my-2\">");

            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "col-md-2 text-center mt-md-0 mt-2");

            content.OpenComponent<RadzenLabel>(15);
            content.AddComponentParameter(16, "TextStyle", TextStyle.Subtitle2);
            content.AddComponentParameter(18, "Text", "Show Theory");
            content.AddComponentParameter(19, "class", "me-3");
            content.CloseComponent();

            // The switch binds to _isTheory through Value, ValueChanged and ValueExpression. Its
            // Change callback calls TheoryChecked, which is what switches the displayed question
            // type.
            content.OpenComponent<RadzenSwitch>(21);
            content.AddComponentParameter(22, "Change", EventCallback.Factory.Create<bool>(this, TheoryChecked));
            content.AddComponentParameter(23, "Value", _isTheory);
            content.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => _isTheory = value));
            content.AddComponentParameter(25, "ValueExpression", (Expression<Func<bool>>)(() => _isTheory));
            content.CloseComponent();

            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(26, "<hr class=\"mt-3\">");

            // After OnInitialized, Type holds Objective or Theory, so one of these cases renders.
            // Both cases pass HideClassSelector because the selector above already supplies the
            // class and subject.
            switch (Type)
            {
                case QuestionType.Objective:
                    content.OpenComponent<QuestionDisplayComponent>(27);
                    content.AddComponentParameter(28, "DisplayType", QuestionDisplayType.View);
                    content.AddComponentParameter(29, "HideClassSelector", true);
                    content.AddComponentParameter(30, "Class", _classId);
                    content.AddComponentParameter(31, "Subject", _subjectId);
                    content.CloseComponent();
                    break;
                case QuestionType.Theory:
                    content.OpenComponent<TheoryQuestionDisplay>(32);
                    content.AddComponentParameter(33, "DisplayType", QuestionDisplayType.View);
                    content.AddComponentParameter(34, "HideClassSelector", true);
                    content.AddComponentParameter(35, "Class", _classId);
                    content.AddComponentParameter(36, "Subject", _subjectId);
                    content.CloseComponent();
                    break;
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Any Type other than Theory becomes Objective, including the value Type holds when the
        // route has no type segment; for example, /Question/ViewQuestion shows objective questions
        // with the switch off.
        if (Type != QuestionType.Theory)
            Type = QuestionType.Objective;
        _isTheory = Type == QuestionType.Theory;
        base.OnInitialized();
    }

    private void TheoryChecked(bool check)
    {
        // Checked selects Theory and unchecked selects Objective. StateHasChanged is queued
        // through InvokeAsync, so the render tree rebuilds and the switch statement swaps the
        // display component.
        Type = check ? QuestionType.Theory : QuestionType.Objective;
        InvokeAsync(StateHasChanged);
    }
}
