/*
 * Builds the Radzen card for one exam on the dashboard, choosing its header, detail rows and
 * buttons from the view mode (ShowExamination), the caller's role (IsModerator, _moderatorSubject)
 * and the exam's moderation and set state. GetExaminationRenderFragment is the entry point: it
 * picks a header fragment, then places GetExaminationDetailsRenderFragment inside a horizontal
 * stack. The details fragment lays out label/value pairs through DetailColumns and buttons through
 * ActionColumn, which keys every column so Blazor can match columns across renders even though
 * each branch emits a different set. IconButton and SplitButton build the buttons, binding clicks
 * and mouse-enter tooltips to this component.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    public partial class ExamDashboardComponent : ComponentBase
    {
        /// <summary>
        /// These fragments hold no instance state, so each is built once and shared by every
        /// component instance. Each uses its base sequence through base+4, and the bases are 20
        /// apart, so no two labels share sequence numbers.
        /// </summary>
        private static readonly RenderFragment SessionLabelRenderFragment = GetLabelRenderFragment(155, "Session");
        private static readonly RenderFragment TermLabelRenderFragment = GetLabelRenderFragment(175, "Term");
        private static readonly RenderFragment ClassLabelRenderFragment = GetLabelRenderFragment(195, "Class");
        private static readonly RenderFragment SubjectLabelRenderFragment = GetLabelRenderFragment(215, "Subject");
        private static readonly RenderFragment TimeLabelRenderFragment = GetLabelRenderFragment(235, "Time");
        private static readonly RenderFragment ObjectiveQuestionsLabelRenderFragment = GetLabelRenderFragment(323, "Obj Qns | Ans");
        private static readonly RenderFragment TheoryQuestionsLabelRenderFragment = GetLabelRenderFragment(343, "Theory Qns");

        /// <summary>
        /// Emits a Subtitle1 RadzenText with no bottom margin whose child is the label; a base of
        /// 155 for "Session" uses sequences 155 to 159. The label is added as markup content, so it
        /// is written out as raw markup.
        /// </summary>
        private static RenderFragment GetLabelRenderFragment(int sequence, string label) => (__builder8) =>
        {
            __builder8.OpenComponent<RadzenText>(sequence);
            __builder8.AddComponentParameter(sequence + 1, "TextStyle", TextStyle.Subtitle1);
            __builder8.AddComponentParameter(sequence + 2, "Class", "rz-mb-0");
            __builder8.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)((__builder9) =>
            {
                __builder9.AddMarkupContent(sequence + 4, label);
            }));
            __builder8.CloseComponent();
        };

        /// <summary>
        /// Card 300px wide. The set-exam view uses the header whose delete button depends on
        /// decryption; otherwise only non-moderators get the moderation-state header, so a
        /// moderator's card opens directly with the details. Each header is followed by a thin
        /// rule.
        /// </summary>
        private RenderFragment GetExaminationRenderFragment(ModerateExamModel exam) => (__builder4) =>
        {
            __builder4.OpenComponent<RadzenCard>(56);
            __builder4.AddComponentParameter(57, "Style", "width: 300px;");
            __builder4.AddAttribute(58, "ChildContent", (RenderFragment)((__builder5) =>
            {
                if (ShowExamination)
                {
                    __builder5.OpenComponent<RadzenRow>(59);
                    __builder5.AddAttribute(60, "ChildContent", GetExaminationsHeaderRenderFragment(exam));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(79, "\r\n                                <hr style=\"border: none; background-color: var(--rz-text-disabled-color); height: 1px; margin: 1rem 0;\">");
                }
                else if (!IsModerator)
                {
                    __builder5.OpenComponent<RadzenRow>(80);
                    __builder5.AddAttribute(81, "ChildContent", GetExamHeaderRenderFragment(exam));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(103, "<hr style=\"border: none; background-color: var(--rz-text-disabled-color); height: 1px; margin: 1rem 0;\">");
                }
                __builder5.OpenComponent<RadzenStack>(104);
                __builder5.AddComponentParameter(105, "Orientation", Orientation.Horizontal);
                __builder5.AddComponentParameter(106, "AlignItems", AlignItems.Center);
                __builder5.AddComponentParameter(107, "Gap", "1rem");
                __builder5.AddAttribute(108, "ChildContent", (RenderFragment)((__builder6) =>
                {
                    __builder6.OpenComponent<RadzenRow>(109);
                    __builder6.AddAttribute(110, "ChildContent", GetExaminationDetailsRenderFragment(exam));
                    __builder6.CloseComponent();
                }));
                __builder5.CloseComponent();
            }));
            __builder4.CloseComponent();
        };

        /// <summary>
        /// Header for the set-exam view: a 10-wide truncated column with the bold exam name and the
        /// type's description.
        /// </summary>
        private RenderFragment GetExaminationsHeaderRenderFragment(ModerateExamModel exam) => (__builder6) =>
        {
            __builder6.OpenComponent<RadzenColumn>(61);
            __builder6.AddComponentParameter(62, "Size", 10);
            __builder6.AddComponentParameter(63, "class", "rz-text-truncate");
            __builder6.AddAttribute(64, "ChildContent", (RenderFragment)((__builder7) =>
            {
                __builder7.OpenElement(65, "b");
                __builder7.AddContent(66, exam.ExaminationName);
                __builder7.CloseElement();
                __builder7.AddContent(67, " - ");
                __builder7.AddContent(68, exam.ExaminationType.Description());
            }));
            __builder6.CloseComponent();
            // The delete button appears only when the moderator has access to this exact class and
            // subject pair and the set copy has not been decrypted; with no _moderatorSubject it
            // never appears.
            if (_moderatorSubject != null)
            {
                if (_moderatorSubject.Access.Exists(p => p.ClassId == exam.ClassId && p.SubjectId == exam.SubjectId))
                {
                    // First requires an entry in _encryptExamList whose Id equals the exam's Id
                    // and throws InvalidOperationException if there is none.
                    if (_encryptExamList.First(p => p.Id == exam.Id).HasDecrypt == false)
                    {
                        __builder6.OpenComponent<RadzenColumn>(69);
                        __builder6.AddComponentParameter(70, "Size", 1);
                        __builder6.AddComponentParameter(71, "class", "rz-text-align-end");
                        __builder6.AddAttribute(72, "ChildContent", (RenderFragment)((__builder7) =>
                        {
                            __builder7.OpenComponent<RadzenButton>(73);
                            __builder7.AddComponentParameter(74, "Icon", "delete_forever");
                            __builder7.AddComponentParameter(75, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeleteExam(exam.Id)));
                            __builder7.AddComponentParameter(76, "Size", ButtonSize.Small);
                            __builder7.AddComponentParameter(77, "ButtonStyle", ButtonStyle.Danger);
                            __builder7.AddComponentParameter(78, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, ShowDeleteExamTooltip));
                            __builder7.CloseComponent();
                        }));
                        __builder6.CloseComponent();
                    }
                }
            }
        };

        /// <summary>
        /// Header for a non-moderator outside the set-exam view: the name column is 9 wide, 10 from
        /// the MD breakpoint, leaving 2 or 1 columns for the delete button.
        /// </summary>
        private RenderFragment GetExamHeaderRenderFragment(ModerateExamModel exam) => (__builder6) =>
        {
            __builder6.OpenComponent<RadzenColumn>(82);
            __builder6.AddComponentParameter(83, "Size", 9);
            __builder6.AddComponentParameter(84, "SizeMD", 10);
            __builder6.AddComponentParameter(85, "class", "rz-text-truncate");
            __builder6.AddAttribute(86, "ChildContent", (RenderFragment)((__builder7) =>
            {
                __builder7.OpenElement(87, "b");
                __builder7.AddContent(88, exam.ExaminationName);
                __builder7.CloseElement();
                __builder7.AddContent(89, " - ");
                __builder7.AddContent(90, exam.ExaminationType.Description());
            }));
            __builder6.CloseComponent();
            // Deletion is offered only while the exam is unsent and no objective or theory
            // question is accepted or has a dependent; a single accepted theory question hides the
            // button.
            if (!exam.IsSentForModeration)
            {
                if (exam.ObjectiveQuestions.Exists(p => p.IsAccepted || p.HasDependent) == false)
                {
                    if (exam.TheoryQuestions.Exists(p => p.IsAccepted || p.HasDependent) == false)
                    {
                        __builder6.OpenComponent<RadzenColumn>(91);
                        __builder6.AddComponentParameter(92, "Size", 2);
                        __builder6.AddComponentParameter(93, "SizeMD", 1);
                        __builder6.AddComponentParameter(94, "class", "rz-text-align-end");
                        __builder6.AddAttribute(95, "ChildContent", (RenderFragment)((__builder7) =>
                        {
                            __builder7.OpenComponent<RadzenButton>(96);
                            __builder7.AddComponentParameter(97, "Icon", "delete_forever");
                            __builder7.AddComponentParameter(98, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeleteModeratedExam(exam.Id)));
                            __builder7.AddComponentParameter(99, "Size", ButtonSize.Small);
                            __builder7.AddComponentParameter(100, "Disabled", exam.IsSentForModeration);
                            __builder7.AddComponentParameter(101, "ButtonStyle", ButtonStyle.Danger);
                            __builder7.AddComponentParameter(102, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, $"Delete {exam.ExaminationType.DisplayName()}")));
                            __builder7.CloseComponent();
                        }));
                        __builder6.CloseComponent();
                    }
                }
            }
        };


        /// <summary>
        /// The exam's details under its header, then the actions of the view: a set exam's status, password, export and results;
        /// the moderator's moderation and its outcome; the teacher's questions, push, modification and view.
        /// </summary>
        private RenderFragment GetExaminationDetailsRenderFragment(ModerateExamModel exam) => builder =>
        {
            DetailColumns(builder, 0, SessionLabelRenderFragment, ExamSessionText(exam));
            DetailColumns(builder, 1, TermLabelRenderFragment, ExamTermText(exam));
            DetailColumns(builder, 2, ClassLabelRenderFragment, ExamClassText(exam));
            DetailColumns(builder, 3, SubjectLabelRenderFragment, ExamSubjectText(exam));
            DetailColumns(builder, 4, TimeLabelRenderFragment, ExamDurationText(exam));
            // Needs at least one question and every question accepted: 3 accepted objective and 0
            // theory gives true; 0 and 0 gives false, since All on empty lists is true and only
            // the count check rejects it.
            bool approved = exam.ObjectiveQuestions.Count + exam.TheoryQuestions.Count > 0 && exam.ObjectiveQuestions.All(p => p.IsAccepted) && exam.TheoryQuestions.All(p => p.IsAccepted);
            if (ShowExamination)
            {
                // Same lookup rule as the header: First throws if no set entry has this Id.
                var set = _encryptExamList.First(p => p.Id == exam.Id);
                var type = exam.ExaminationType.DisplayName();
                // Shows the furthest state in the order written, activated, downloaded, decrypted,
                // set; an exam both downloaded and written reads "has been written".
                ActionColumn(builder, 10, 12, DetailText(set.IsWritten ? $"{type} has been written" : set.IsActivated ? $"{type} has been activated"
                    : set.IsDownloaded ? $"{type} has been downloaded" : set.HasDecrypt ? $"{type} has been decrypted" : $"{type} has been set"));
                // Password reset and export need moderator access to this class and subject and an
                // undecrypted set; the null-conditional makes a missing _moderatorSubject count as
                // no access.
                if (_moderatorSubject?.Access.Exists(p => p.ClassId == exam.ClassId && p.SubjectId == exam.SubjectId) == true && !set.HasDecrypt)
                {
                    ActionColumn(builder, 11, 4, IconButton("lock_reset", ButtonStyle.Warning, () => SetExamination(exam.Id, true), ShowChangePasswordTooltip));
                    ActionColumn(builder, 12, 4, SplitButton("picture_as_pdf", args => ExportExaminationInBrainBuster(exam.Id, args), $"Export {type}",
                        ("Examination", Enum.GetName(QuestionType.Objective)!), ("Brain Buster", Enum.GetName(QuestionType.BrainBuster)!)));
                }

                // Offered in every state of this view; the clicked item's Value ("download_ques",
                // "questions" or "fillable") reaches ExportMainExam.
                ActionColumn(builder, 13, 4, SplitButton("download", args => ExportMainExam(args, exam.Id), "Download Questions",
                    ("Questions", "download_ques"), ("Exam Paper", "questions"), ("Fillable Exam", "fillable")));
                // Result downloads appear only once the exam is written: per-section results
                // through ViewExamination, a summary through DownloadExamResult.
                if (set.IsWritten)
                {
                    ActionColumn(builder, 14, 6, SplitButton("grading", args => ViewExamination(args, exam.Id), "Download Exam Result", ("Objective", "objective"), ("Theory", "theory")));
                    ActionColumn(builder, 15, 6, IconButton("summarize", ButtonStyle.Info, () => DownloadExamResult(exam.Id), ShowDownloadExamResultTooltip));
                }
                // Returning here keeps question counts and moderation buttons out of the set-exam
                // view.
                return;
            }

            DetailColumns(builder, 5, ObjectiveQuestionsLabelRenderFragment, ExamQuestionsPartial(exam, true));
            DetailColumns(builder, 6, TheoryQuestionsLabelRenderFragment, ExamQuestionsPartial(exam, false));
            // A moderator always gets the moderation button; a sent, fully approved exam adds the
            // send button, otherwise a sent exam with any moderated but unaccepted question adds
            // send-for-correction.
            if (IsModerator)
            {
                ActionColumn(builder, 20, 6, ModerateExamButton(exam));
                if (exam.IsSentForModeration && approved)
                    ActionColumn(builder, 21, 6, SendExamButton(exam));
                else if (exam.IsSentForModeration && (exam.ObjectiveQuestions.Exists(p => p.IsModerated && !p.IsAccepted) || exam.TheoryQuestions.Exists(p => p.IsModerated && !p.IsAccepted)))
                    ActionColumn(builder, 22, 6, SendForCorrectionButton(exam));
                return;
            }

            ActionColumn(builder, 30, 3, ModerateExam(exam));
            // Four 3-wide columns fill the 12-column grid; the second shows the send button only
            // for an approved exam not yet sent for moderation, and the push button otherwise.
            ActionColumn(builder, 31, 3, approved && !exam.IsSentForModeration ? SendExamButton(exam) : PushExam(exam));
            ActionColumn(builder, 32, 3, ModifyExamButton(exam));
            ActionColumn(builder, 33, 3, ViewExamButton(exam));
        };

        /// <summary>
        /// Writes a 4-wide label and 8-wide value, filling a 12-column row. Keys are key*2+100 and
        /// key*2+101, so Class (2) uses 104 and 105; details 0 to 6 span 100 to 113, clear of
        /// action keys 10 to 33.
        /// </summary>
        private static void DetailColumns(RenderTreeBuilder builder, int key, RenderFragment label, RenderFragment value)
        {
            ActionColumn(builder, key * 2 + 100, 4, label);
            ActionColumn(builder, key * 2 + 101, 8, value);
        }

        /// <summary>
        /// Every column opens with sequence 0 and is told apart only by SetKey, so Blazor matches
        /// columns by key when the set changes between renders; keys must stay distinct among a
        /// row's columns, as Blazor rejects duplicate sibling keys.
        /// </summary>
        private static void ActionColumn(RenderTreeBuilder builder, int key, int size, RenderFragment content)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.SetKey(key);
            builder.AddComponentParameter(1, "Size", size);
            builder.AddComponentParameter(2, "class", "rz-text-truncate");
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Small button that drops its MouseEventArgs and just runs the given task; mouse enter
        /// passes the button's ElementReference to the tooltip action. Both callbacks target this
        /// component, so handling them re-renders it.
        /// </summary>
        private RenderFragment IconButton(string icon, ButtonStyle style, Func<Task> click, Action<ElementReference> tooltip) => builder =>
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "Icon", icon);
            builder.AddComponentParameter(2, "Size", ButtonSize.Small);
            builder.AddComponentParameter(3, "ButtonStyle", style);
            builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddComponentParameter(5, "MouseEnter", EventCallback.Factory.Create(this, tooltip));
            builder.CloseComponent();
        };

        /// <summary>
        /// Small split button whose popup opens on every click; the handler receives the clicked
        /// RadzenSplitButtonItem, carrying one of the values given here.
        /// </summary>
        private RenderFragment SplitButton(string icon, Func<RadzenSplitButtonItem, Task> click, string tooltip, params (string Text, string Value)[] items) => builder =>
        {
            builder.OpenComponent<RadzenSplitButton>(0);
            builder.AddComponentParameter(1, "Icon", icon);
            builder.AddComponentParameter(2, "Size", ButtonSize.Small);
            builder.AddComponentParameter(3, "AlwaysOpenPopup", true);
            builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create(this, click));
            builder.AddComponentParameter(5, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, args => ShowTooltip(args, tooltip)));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(list =>
            {
                // Items render in the given order, reusing sequences 7 to 9 for each, as Blazor
                // expects for content built in a loop.
                foreach (var (text, value) in items)
                {
                    list.OpenComponent<RadzenSplitButtonItem>(7);
                    list.AddComponentParameter(8, "Text", text);
                    list.AddComponentParameter(9, "Value", value);
                    list.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };
    }
}
