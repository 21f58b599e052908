/*
 * Builds one exam's summary inside ExamDashboardComponent's render tree. It first emits seven
 * label/value pairs of Radzen columns, then a lower section chosen by ShowExamination. When
 * ShowExamination is true, it finds the exam's entry in _encryptExamList, turns that entry's flags
 * into a status sentence, and shows moderator action columns or a single info column, depending on
 * whether _moderatorSubject grants access to this exam. Otherwise it shows two more label/value
 * pairs, then either moderator controls with a flagged or approved badge read from
 * _termExamination, or four action columns for other users. Labels come from exam-independent
 * RenderSummaryLabelN fragments, while value and action fragments capture the exam.
 */
#pragma warning disable 1591

namespace Galrotro.UILibrary.Components.AAAComponent
{
    #line hidden
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using BootstrapBlazor.Components;
    using Microsoft.Extensions.Localization;
    using CommonLibrary.Interfaces;
    using CommonLibrary.Models;
    using Galrotro.UIApplicationLayer.ViewModels;
    using Galrotro.UILibrary;
    using Galrotro.UILibrary.Components.AAAComponent;
    using Galrotro.UILibrary.Components.Layout;
    using Radzen;
    using Radzen.Blazor;
    using TinyMCE.Blazor;
    using Galrotro.UILibrary.Components.StudentComponent;
    using Galrotro.UILibrary.Components.MessengerComponent;
    using CommonLibrary.Processor;

#line default
#line hidden
#nullable restore
#line (1,2)-(8,3) "..\..\UILibrary\Components\AAAComponent\ExamDashboardComponent.razor"
using PSC.Blazor.Components.BrowserDetect;

#line default
#line hidden
#nullable enable

    public partial class ExamDashboardComponent : ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits only sibling RadzenColumn frames and opens no container of its own, so the
        /// caller's surrounding frame holds and lays out the columns. Every branch reads component
        /// state (ShowExamination, IsModerator, _encryptExamList, _moderatorSubject,
        /// _termExamination) at the moment of rendering, so changing any of them only takes effect
        /// on the next render.
        /// </summary>
        private void BuildExamSummary(RenderTreeBuilder __builder, ModerateExamModel exam)
        {
            // The integer on each builder call is a Blazor sequence number, used to match frames
            // between renders. It must stay fixed for its call site and rise in source order, so a
            // new call needs its own unused number, and existing numbers must not be shifted.
            // Skipped numbers between call sites are harmless.
            __builder.OpenComponent<RadzenColumn>(111);
            // A label width of 4 plus the paired value width of 8 makes 12, the full width of
            // Radzen's column grid, so each label/value pair fills one row.
            __builder.AddComponentParameter(112, "Size", 4);
            __builder.AddComponentParameter(113, "class", "rz-text-truncate");
            // Label fragments are passed as method groups with no exam argument, so they render
            // the same text for every exam. Only the value columns vary per exam.
            __builder.AddAttribute(114, "ChildContent", (RenderFragment)RenderSummaryLabel1);
            __builder.CloseComponent();
            __builder.AddMarkupContent(120, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(121);
            __builder.AddComponentParameter(122, "Size", 8);
            __builder.AddComponentParameter(123, "class", "rz-text-truncate");
            // The first value is built inline rather than through a RenderSummaryValue method. It
            // shows the text from Description() on ExaminationType as italic Subtitle1 text with
            // no bottom margin.
            __builder.AddAttribute(124, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<RadzenText>(125);
                __builder2.AddComponentParameter(126, "TextStyle", Radzen.Blazor.TextStyle.Subtitle1);
                __builder2.AddComponentParameter(127, "Class", "rz-mb-0 font-italic");
                // A third nesting level is needed because RadzenText's own ChildContent is also a
                // RenderFragment, written into a separate builder.
                __builder2.AddAttribute(128, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(129, exam.ExaminationType.Description())));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(130, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(131);
            __builder.AddComponentParameter(132, "Size", 4);
            __builder.AddComponentParameter(133, "class", "rz-text-truncate");
            __builder.AddAttribute(134, "ChildContent", (RenderFragment)RenderSummaryLabel2);
            __builder.CloseComponent();
            __builder.AddMarkupContent(140, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(141);
            __builder.AddComponentParameter(142, "Size", 8);
            __builder.AddComponentParameter(143, "class", "rz-text-truncate");
            // The lambda captures exam, so when Blazor later invokes the fragment it renders this
            // exam's value, not whichever exam the caller handles next.
            __builder.AddAttribute(144, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue2(__builder2, exam)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(150, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(151);
            __builder.AddComponentParameter(152, "Size", 4);
            __builder.AddComponentParameter(153, "class", "rz-text-truncate");
            __builder.AddAttribute(154, "ChildContent", (RenderFragment)RenderSummaryLabel3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(160, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(161);
            __builder.AddComponentParameter(162, "Size", 8);
            __builder.AddComponentParameter(163, "class", "rz-text-truncate");
            __builder.AddAttribute(164, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue3(__builder2, exam)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(170, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(171);
            __builder.AddComponentParameter(172, "Size", 4);
            __builder.AddComponentParameter(173, "class", "rz-text-truncate");
            __builder.AddAttribute(174, "ChildContent", (RenderFragment)RenderSummaryLabel4);
            __builder.CloseComponent();
            __builder.AddMarkupContent(180, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(181);
            __builder.AddComponentParameter(182, "Size", 8);
            __builder.AddComponentParameter(183, "class", "rz-text-truncate");
            __builder.AddAttribute(184, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue4(__builder2, exam)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(190, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(191);
            __builder.AddComponentParameter(192, "Size", 4);
            __builder.AddComponentParameter(193, "class", "rz-text-truncate");
            __builder.AddAttribute(194, "ChildContent", (RenderFragment)RenderSummaryLabel5);
            __builder.CloseComponent();
            __builder.AddMarkupContent(200, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(201);
            __builder.AddComponentParameter(202, "Size", 8);
            __builder.AddComponentParameter(203, "class", "rz-text-truncate");
            __builder.AddAttribute(204, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue5(__builder2, exam)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(210, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(211);
            __builder.AddComponentParameter(212, "Size", 4);
            __builder.AddComponentParameter(213, "class", "rz-text-truncate");
            __builder.AddAttribute(214, "ChildContent", (RenderFragment)RenderSummaryLabel6);
            __builder.CloseComponent();
            __builder.AddMarkupContent(220, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(221);
            __builder.AddComponentParameter(222, "Size", 8);
            __builder.AddComponentParameter(223, "class", "rz-text-truncate");
            __builder.AddAttribute(224, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue6(__builder2, exam)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(230, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(231);
            __builder.AddComponentParameter(232, "Size", 4);
            __builder.AddComponentParameter(233, "class", "rz-text-truncate");
            __builder.AddAttribute(234, "ChildContent", (RenderFragment)RenderSummaryLabel7);
            __builder.CloseComponent();
            __builder.AddMarkupContent(240, "\r\n                                    ");
            __builder.OpenComponent<RadzenColumn>(241);
            __builder.AddComponentParameter(242, "Size", 8);
            __builder.AddComponentParameter(243, "class", "rz-text-truncate");
            __builder.AddAttribute(244, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue7(__builder2, exam)));
            __builder.CloseComponent();

            // ShowExamination switches the lower section between the encryption-status view and
            // the extra-details view. Exactly one of the two is emitted per call.
            if (ShowExamination)
            {
                // Stays empty when none of the four flags checked below is set, and that empty
                // string is what RenderExaminationStatus then receives.
                var status = "";
                // First throws InvalidOperationException when nothing matches. So while
                // ShowExamination is true, _encryptExamList must hold a matching entry for every
                // exam rendered, or rendering fails. If several entries match, only the first is
                // used.
                var encryptedExam = _encryptExamList.First(x => EncryptedExamMatches(x, exam));
                // The flags are tested in a fixed priority: written, then activated, then
                // downloaded, then decrypted. For example, an entry with both IsWritten and
                // HasDecrypt set produces only the "has been written" sentence. If DisplayName()
                // returned "Biology", the result would be "Biology has been written".
                if (encryptedExam.IsWritten)
                {
                    status = exam.ExaminationType.DisplayName() + " has been written";
                }
                else if (encryptedExam.IsActivated)
                {
                    status = exam.ExaminationType.DisplayName() + " has been activated";
                }
                else if (encryptedExam.IsDownloaded)
                {
                    status = exam.ExaminationType.DisplayName() + " has been downloaded";
                }
                else if (encryptedExam.HasDecrypt)
                {
                    status = exam.ExaminationType.DisplayName() + " has been decrypted";
                }

                // Size 12 takes the whole row, so the status sentence always sits on its own line
                // above any action columns.
                __builder.OpenComponent<RadzenColumn>(250);
                __builder.AddComponentParameter(251, "Size", 12);
                __builder.AddComponentParameter(252, "class", "rz-text-truncate text-center");
                __builder.AddAttribute(253, "ChildContent", (RenderFragment)(__builder2 => RenderExaminationStatus(__builder2, status)));
                __builder.CloseComponent();

                // The null check runs first, so Access is never read when _moderatorSubject is
                // null. In that case, or when no Access item satisfies SubjectMatchesExam for this
                // exam, the else branch shows the info column instead.
                if (_moderatorSubject != null && _moderatorSubject.Access.Exists(s => SubjectMatchesExam(s, exam)))
                {
                    __builder.OpenComponent<RadzenColumn>(258);
                    __builder.AddComponentParameter(259, "Size", 6);
                    __builder.AddComponentParameter(260, "class", "rz-text-truncate text-center");
                    // Both of the first two actions hide once HasDecrypt is true. The third is
                    // shown only once IsWritten is true. A hidden column is not rendered, but its
                    // frame sequence stays reserved. Each action fragment receives the
                    // encryptedExam found above for this render.
                    __builder.AddComponentParameter(261, "Visible", !encryptedExam.HasDecrypt);
                    __builder.AddAttribute(262, "ChildContent", (RenderFragment)(__builder2 => RenderExaminationAction1(__builder2, exam, encryptedExam)));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(269, "\r\n                                            ");
                    __builder.OpenComponent<RadzenColumn>(270);
                    __builder.AddComponentParameter(271, "Size", 6);
                    __builder.AddComponentParameter(272, "class", "rz-text-truncate text-center");
                    __builder.AddComponentParameter(273, "Visible", !encryptedExam.HasDecrypt);
                    __builder.AddAttribute(274, "ChildContent", (RenderFragment)(__builder2 => RenderExaminationAction2(__builder2, exam, encryptedExam)));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(293, "\r\n                                            ");
                    __builder.OpenComponent<RadzenColumn>(294);
                    __builder.AddComponentParameter(295, "Size", 6);
                    __builder.AddComponentParameter(296, "class", "rz-text-truncate text-center");
                    // With IsWritten true and HasDecrypt false, all three Size 6 columns are
                    // visible. That totals 18 of the 12 grid units, so the third does not fit
                    // beside the first two. With HasDecrypt true as well, only this one shows.
                    __builder.AddComponentParameter(297, "Visible", encryptedExam.IsWritten);
                    __builder.AddAttribute(298, "ChildContent", (RenderFragment)(__builder2 => RenderExaminationAction3(__builder2, exam, encryptedExam)));
                    __builder.CloseComponent();
                }
                else
                {
                    // Users without matching subject access get one full-width info column, built
                    // from the same encryptedExam lookup.
                    __builder.OpenComponent<RadzenColumn>(307);
                    __builder.AddComponentParameter(308, "Size", 12);
                    __builder.AddComponentParameter(309, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(310, "ChildContent", (RenderFragment)(__builder2 => RenderExaminationInfo(__builder2, exam, encryptedExam)));
                    __builder.CloseComponent();
                }
            }
            else
            {
                // This details view adds two more label/value pairs (the eighth and ninth) after
                // the seven shared ones, keeping the same 4 + 8 split.
                __builder.OpenComponent<RadzenColumn>(319);
                __builder.AddComponentParameter(320, "Size", 4);
                __builder.AddComponentParameter(321, "class", "rz-text-truncate");
                __builder.AddAttribute(322, "ChildContent", (RenderFragment)RenderSummaryLabel8);
                __builder.CloseComponent();
                __builder.AddMarkupContent(328, "\r\n                                        ");
                __builder.OpenComponent<RadzenColumn>(329);
                __builder.AddComponentParameter(330, "Size", 8);
                __builder.AddComponentParameter(331, "class", "rz-text-truncate");
                __builder.AddAttribute(332, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue8(__builder2, exam)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(338, "\r\n                                        ");
                __builder.OpenComponent<RadzenColumn>(339);
                __builder.AddComponentParameter(340, "Size", 4);
                __builder.AddComponentParameter(341, "class", "rz-text-truncate");
                __builder.AddAttribute(342, "ChildContent", (RenderFragment)RenderSummaryLabel9);
                __builder.CloseComponent();
                __builder.AddMarkupContent(348, "\r\n                                        ");
                __builder.OpenComponent<RadzenColumn>(349);
                __builder.AddComponentParameter(350, "Size", 8);
                __builder.AddComponentParameter(351, "class", "rz-text-truncate");
                __builder.AddAttribute(352, "ChildContent", (RenderFragment)(__builder2 => RenderSummaryValue9(__builder2, exam)));
                __builder.CloseComponent();

                // Moderators get one review column and possibly a status badge. Everyone else gets
                // four action columns in the else branch.
                if (IsModerator)
                {
                    __builder.OpenComponent<RadzenColumn>(358);
                    __builder.AddComponentParameter(359, "Size", 6);
                    __builder.AddComponentParameter(360, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(361, "ChildContent", (RenderFragment)(__builder2 => RenderModeratorAction(__builder2, exam)));
                    __builder.CloseComponent();

                    // FirstOrDefault, unlike the First call in the other branch, tolerates a
                    // missing term examination. With no match, termExam is null and only the
                    // moderator action column is rendered.
                    var termExam = _termExamination.FirstOrDefault(t => TermExamMatches(t, exam));
                    // The badge logic applies only after the term exam has been sent for
                    // moderation. Before that, the moderator action column stands alone.
                    if (termExam != null && termExam.IsSentForModeration)
                    {
                        // Flagged wins over approved. A single flagged question in either list
                        // shows the flagged badge, even if every other question is approved. Any
                        // stops at the first flagged question it finds.
                        if (termExam.ObjectiveQuestions.Any(IsObjectiveQuestionFlagged) || termExam.TheoryQuestions.Any(IsTheoryQuestionFlagged))
                        {
                            __builder.OpenComponent<RadzenColumn>(382);
                            __builder.AddComponentParameter(383, "Size", 6);
                            __builder.AddComponentParameter(384, "class", "rz-text-truncate text-center");
                            __builder.AddAttribute(385, "ChildContent", (RenderFragment)(__builder2 => RenderModerationFlagged(__builder2, exam)));
                            __builder.CloseComponent();
                        }
                        else if (termExam.ObjectiveQuestions.Count(IsObjectiveQuestionApproved) == termExam.ObjectiveQuestions.Count
                            && termExam.TheoryQuestions.Count(IsTheoryQuestionApproved) == termExam.TheoryQuestions.Count)
                        {
                            __builder.OpenComponent<RadzenColumn>(392);
                            __builder.AddComponentParameter(393, "Size", 6);
                            __builder.AddComponentParameter(394, "class", "rz-text-truncate text-center");
                            __builder.AddAttribute(395, "ChildContent", (RenderFragment)(__builder2 => RenderModerationApproved(__builder2, exam)));
                            __builder.CloseComponent();
                        }
                    }
                }
                else
                {
                    // Four columns of Size 3 add up to exactly 12, so the four exam actions share
                    // one row. Each action fragment captures the same exam.
                    __builder.OpenComponent<RadzenColumn>(403);
                    __builder.AddComponentParameter(404, "Size", 3);
                    __builder.AddComponentParameter(405, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(406, "ChildContent", (RenderFragment)(__builder2 => RenderExamAction1(__builder2, exam)));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(427, "\r\n                                            ");
                    __builder.OpenComponent<RadzenColumn>(428);
                    __builder.AddComponentParameter(429, "Size", 3);
                    __builder.AddComponentParameter(430, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(431, "ChildContent", (RenderFragment)(__builder2 => RenderExamAction2(__builder2, exam)));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(439, "\r\n                                            ");
                    __builder.OpenComponent<RadzenColumn>(440);
                    __builder.AddComponentParameter(441, "Size", 3);
                    __builder.AddComponentParameter(442, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(443, "ChildContent", (RenderFragment)(__builder2 => RenderExamAction3(__builder2, exam)));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(462, "\r\n                                            ");
                    __builder.OpenComponent<RadzenColumn>(463);
                    __builder.AddComponentParameter(464, "Size", 3);
                    __builder.AddComponentParameter(465, "class", "rz-text-truncate text-center");
                    __builder.AddAttribute(466, "ChildContent", (RenderFragment)(__builder2 => RenderExamAction4(__builder2, exam)));
                    __builder.CloseComponent();
                }
            }
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
