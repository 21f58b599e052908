/*
 * Supplies exam-dashboard pieces for this partial component: a checkbox-list validator and three
 * render fragments that build the render tree directly. ModerateExam and PushExam render per-exam
 * buttons. Their clicks pass the exam's Id to AddQuestion and OnModerateExam. Their hover events
 * call ShowTooltip with a label built from the examination type's display name.
 * ModerationDialogWidget renders a password input bound two-way to the component's
 * _encryptExamPassword field, so the typed text stays on the component after the fragment renders.
 * Both exam buttons are disabled once the exam is marked as sent for moderation.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Radzen.Blazor;
using System.Security.Claims;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent;

/// <summary>
/// ExamDashboardComponent for User Component
/// </summary>
[Authorize]
public partial class ExamDashboardComponent
{
    /// <summary>
    /// Reports the check through the list's Name, setting "ErrorMsg" when invalid and "" when
    /// valid, instead of a return value. The returned task is already complete.
    /// </summary>
    private Task ValidateQuestions(RadzenCheckBoxList<QuestionId> qnsSetValue) {
        // A null selection counts as invalid, and returning here keeps the Any call below from
        // running on null.
        if (qnsSetValue.Value == null) {
            qnsSetValue.Name = "ErrorMsg";

            return Task.Delay(0);
        }

        // Any Empty entry makes the whole list invalid. For example, one real id plus
        // QuestionId.Empty gives "ErrorMsg", while two real ids give "". A non-null but empty
        // selection also gives "", because Any finds no match.
        qnsSetValue.Name = qnsSetValue.Value.Any(a => a == QuestionId.Empty) ? "ErrorMsg" : "";

        return Task.Delay(0);
    }

    RenderFragment ModerateExam(ModerateExamModel exam)
        => __builder7 =>
        {
            // The numeric arguments are render-tree sequence numbers that Blazor uses to match
            // frames between renders, so each must stay unique and fixed at its call site.
            __builder7.OpenComponent<RadzenSplitButton>(444);
            // The clicked item arrives as args, so AddQuestion receives both the exam's Id and
            // which question kind was picked.
            __builder7.AddComponentParameter(445, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<RadzenSplitButtonItem>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RadzenSplitButtonItem>(this, args => AddQuestion(exam.Id, args))));
            __builder7.AddComponentParameter(446, "Icon", "add_circle_outline");
            __builder7.AddComponentParameter(447, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ButtonSize>(ButtonSize.Small));
            __builder7.AddComponentParameter(448, "AlwaysOpenPopup", true);
            __builder7.AddComponentParameter(449, "ButtonStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ButtonStyle>(ButtonStyle.Primary));
            // Stops questions from being added once the exam has been sent for moderation.
            __builder7.AddComponentParameter(450, "Disabled", exam.IsSentForModeration);
            __builder7.AddComponentParameter(451, "MouseEnter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.ElementReference>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ElementReference>(this, args => ShowTooltip(args, $"Add Questions to {exam.ExaminationType.DisplayName()}"))));
            __builder7.AddAttribute(452, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 =>
            {
                __builder8.OpenComponent<RadzenSplitButtonItem>(453);
                __builder8.AddComponentParameter(454, "Text", "Objective Qns");
                // Item values are enum member names such as "Objective", so the click handler
                // receives the question kind as a string.
                __builder8.AddComponentParameter(455, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Enum.GetName(QuestionType.Objective)));
                __builder8.AddComponentParameter(456, "Icon", "abc");
                __builder8.CloseComponent();
                __builder8.AddMarkupContent(457, "\r\n                                                    ");
                __builder8.OpenComponent<RadzenSplitButtonItem>(458);
                __builder8.AddComponentParameter(459, "Text", "Theory Qns");
                __builder8.AddComponentParameter(460, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Enum.GetName(QuestionType.Theory)));
                __builder8.AddComponentParameter(461, "Icon", "draw");
                __builder8.CloseComponent();
            }
            ));
            __builder7.CloseComponent();
        }
    ;
    /// <summary>
    /// Push Examination for Moderation
    /// </summary>
    RenderFragment PushExam(ModerateExamModel exam) => __builder8 =>
    {
        __builder8.OpenComponent<RadzenButton>(467);
        __builder8.AddComponentParameter(468, "Icon", "compare_arrows");
        __builder8.AddComponentParameter(469, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ButtonSize>(ButtonSize.Small));
        // The mouse event arguments are ignored, and only the exam's Id is passed on.
        __builder8.AddComponentParameter(470, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, a => OnModerateExam(exam.Id))));
        __builder8.AddComponentParameter(471, "ButtonStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ButtonStyle>(ButtonStyle.Danger));
        // && binds before ||, so the button is disabled when both question lists are empty or the
        // exam is already sent. With 0 objective and 3 theory questions and the exam not sent, the
        // first part is false and the button stays enabled.
        __builder8.AddComponentParameter(472, "Disabled", exam.ObjectiveQuestions.Count <= 0 && exam.TheoryQuestions.Count <= 0 || exam.IsSentForModeration);
        __builder8.AddComponentParameter(473, "MouseEnter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.ElementReference>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ElementReference>(this, args => ShowTooltip(args, $"Push {exam.ExaminationType.DisplayName()} for Moderation"))));
        __builder8.CloseComponent();
    }
    ;

    /// <summary>
    /// ModerationDialog widget for User to enter the protection password
    /// </summary>
    RenderFragment ModerationDialogWidget(DialogService ds, ExamId examId) => __builder2 =>
    {
        __builder2.OpenComponent<RadzenStack>(474);
        __builder2.AddComponentParameter(475, "Gap", "1.5rem");
        __builder2.AddAttribute(476, "ChildContent", (RenderFragment)(__builder4 =>
        {
            __builder4.OpenComponent<RadzenText>(479);
            __builder4.AddComponentParameter(480, "TextStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TextStyle>(TextStyle.Subtitle2));
            __builder4.AddComponentParameter(481, "TagName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TagName>(TagName.H3));
            __builder4.AddComponentParameter(482, "Text", "Protection Password");
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(483, "\r\n                        ");
            __builder4.OpenComponent<RadzenPassword>(484);
            __builder4.AddComponentParameter(485, "Placeholder", "Enter Encryption Password");
            __builder4.AddComponentParameter(486, "class", "form-control");
            __builder4.AddComponentParameter(487, "AutoComplete", "false");
            // Value, ValueChanged and ValueExpression together form a two-way binding. Each change
            // writes the typed text into _encryptExamPassword, and ValueExpression identifies that
            // field to form validation.
            __builder4.AddComponentParameter(488, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_encryptExamPassword));
            // The callback assigns the new value straight to the field and re-renders this
            // component, so later readers of _encryptExamPassword see the latest input.
            __builder4.AddComponentParameter(489, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => _encryptExamPassword = __value, _encryptExamPassword))));
            __builder4.AddComponentParameter(490, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((System.Linq.Expressions.Expression<Func<string>>)(() => _encryptExamPassword)));
            __builder4.CloseComponent();
        }));
        __builder2.CloseComponent();
    };
}
