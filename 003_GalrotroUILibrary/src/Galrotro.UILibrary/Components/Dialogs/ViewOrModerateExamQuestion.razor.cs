/*
 * Shows an exam's questions one at a time. A user whose moderation team covers the exam's class
 * and subject gets moderation records; everyone else gets read-only copies built from the question
 * stores. OnInitializedAsync loads the exam, sets _canModerate, and fills _nonDependentQuestions
 * with the exam's questions of the routed Type that have no dependent; that list's order and
 * length drive paging. Each pager change calls GetQuestions, which refetches the single question
 * at that index from the store matching _canModerate. The child partial reports exam edits through
 * ExamModified, which reloads the exam and re-renders.
 */
#nullable enable
using Galrotro.UILibrary.Components.PartialRenderer;

using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;

using CommunityToolkit.Mvvm.Messaging;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using Radzen;
using Radzen.Blazor;

using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.Dialogs
{
    [Authorize]
    [Route("/Examination/ViewOrModerateExam/{examId}/{Type:int}")]
    public class ViewOrModerateExamQuestion : ComponentBase
    {
        #region Route Parameter
        [Parameter] public ExamId ExamId { get; set; }

        /// <summary>
        /// Picks objective or theory questions; any other value leaves the question list empty, so
        /// nothing is listed.
        /// </summary>
        [Parameter] public QuestionType Type { get; set; }
        #endregion

        #region Injected Services
        [Inject] private ILocalDataAccess<ModerateExamModel> ModerateExamDb { get; set; }

        [Inject] private ILocalDataAccess<ModerationTeamModel> ModerateTeamDb { get; set; }

        [Inject] private ILocalDataAccess<ObjectiveQuestionModerationModel> ModerationQnsDb { get; set; }

        [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; }

        [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; }

        [Inject] private UserLocalData SessionVariables { get; set; }

        [Inject] private NavigationManager NavManager { get; set; }

        [Inject] private IJSRuntime JavaScript { get; set; }
        #endregion

        /// <summary>
        /// Moderation team entry for the signed-in user, matched on UserId; null when the user has
        /// none, which denies moderation.
        /// </summary>
        private ModerationTeamModel? _team;
        /// <summary>
        /// Set only when the team's Access holds an entry with the exam's ClassId and SubjectId; it
        /// decides which store GetQuestions reads and is passed to each partial.
        /// </summary>
        private bool _canModerate;

        /// <summary>
        /// Ordered questions for the exam, where entry i backs pager page i; GetQuestions uses only
        /// each entry's QuestionId and reloads the rest.
        /// </summary>
        private List<ObjectiveQuestionModerationModel> _nonDependentQuestions = [];

        #region SetUp Corrections
        /// <summary>
        /// Radzen fills {0} with the current page, {1} with the page count and {2} with Count; with
        /// one question per page, page and question numbers coincide.
        /// </summary>
        private readonly string _pagingSummaryFormat = "Displaying question {0} of {1} (total {2} records)";
        /// <summary>
        /// Holds at most one question, the one for the current page, as returned by GetQuestions.
        /// </summary>
        private IEnumerable<ObjectiveQuestionModerationModel> _questionsList = [];

        private ModerateExamModel? _exam;

        /// <summary>
        /// Total question count given to the pager; because PageSize is 1 it is also the number of
        /// pages.
        /// </summary>
        private int _count;
        private RadzenPager? _pagingRef = null;
        /// <summary>
        /// Keeps the fieldset hidden until OnInitializedAsync has finished, and hidden for good if
        /// it navigated away early.
        /// </summary>
        private bool _isVisible;
        #endregion

        #region Layout
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The fieldset wraps a data list that renders whatever _questionsList holds and a
            // separate pager that only decides which question gets fetched into it.
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddComponentParameter(1, "Visible", _isVisible);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<RadzenDataList<ObjectiveQuestionModerationModel>>(3);
                contentBuilder.AddComponentParameter(4, "WrapItems", true);
                // The list does no paging itself; the pager below swaps the single item in
                // _questionsList instead.
                contentBuilder.AddComponentParameter(5, "AllowPaging", false);
                contentBuilder.AddComponentParameter(6, "Data", _questionsList);
                contentBuilder.AddComponentParameter(7, "Template", (RenderFragment<ObjectiveQuestionModerationModel>)(question => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ViewOrModeratePartial>(8);
                    itemBuilder.AddComponentParameter(9, "Question", question);
                    itemBuilder.AddComponentParameter(10, "Type", Type);
                    itemBuilder.AddComponentParameter(11, "Exam", _exam);
                    itemBuilder.AddComponentParameter(12, "CanModerate", _canModerate);
                    // Lets the partial tell this page the exam was changed so the shared _exam is
                    // reloaded for every item.
                    itemBuilder.AddComponentParameter(13, "ExamChanged", EventCallback.Factory.Create(this, ExamModified));
                    itemBuilder.CloseComponent();
                }));
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<RadzenPager>(15);
                contentBuilder.AddComponentParameter(16, "ShowPagingSummary", true);
                contentBuilder.AddComponentParameter(17, "PagingSummaryFormat", _pagingSummaryFormat);
                contentBuilder.AddComponentParameter(18, "HorizontalAlign", HorizontalAlign.Justify);
                // One question per page makes the pager's PageIndex a direct index into
                // _nonDependentQuestions: with 3 questions, choosing page 2 gives PageIndex 1 and
                // loads _nonDependentQuestions[1].
                contentBuilder.AddComponentParameter(19, "PageSize", 1);
                contentBuilder.AddComponentParameter(20, "PageNumbersCount", 5);
                contentBuilder.AddComponentParameter(21, "PageChanged", EventCallback.Factory.Create<PagerEventArgs>(this, PageChanged));
                contentBuilder.AddComponentParameter(22, "Count", _count);
                // Stores the pager's count back into _count so the next render passes the same
                // value.
                contentBuilder.AddComponentParameter(23, "CountChanged", EventCallback.Factory.Create<int>(this, value => _count = value));
                contentBuilder.AddComponentReferenceCapture(24, reference => _pagingRef = (RadzenPager)reference);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        #endregion

        #region Modal Methods

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            

            // Calls the page script ProcessMath after every render, not just the first, so each
            // newly shown question is passed through it.
            await JavaScript.InvokeVoidAsync("ProcessMath");
        }

        protected override async Task OnInitializedAsync()
        {
            // When no exam has this id, the user is sent away and _isVisible stays false.
            _exam = await ModerateExamDb.SelectOne(p => p.Id == ExamId);

            if (_exam == null)
            {
                NavManager.NavigateTo(_team == null ? "/Examination/Dashboard" : "/Examination/Moderate");
                return;
            }

            _team = await ModerateTeamDb.SelectOne(p => p.UserId == SessionVariables.UserId);


            // Moderation needs both a team entry and an access grant for exactly this exam's class
            // and subject pair.
            if (_team!=null && _team.Access.Exists(p => p.ClassId == _exam.ClassId && p.SubjectId == _exam.SubjectId))
            {
                _canModerate = true;
                // Moderators get moderation records whose QuestionId appears in the exam's
                // question ids for the chosen Type, with records that have a dependent dropped.
                _nonDependentQuestions = Type switch
                {
                    QuestionType.Objective => [.. (await ModerationQnsDb.Select(p => _exam.ObjectiveQuestions.Select(q=>q.QuestionId).Any(a => a == p.QuestionId))).Where(p => !p.HasDependent)],
                    QuestionType.Theory => [.. (await ModerationQnsDb.Select(p => _exam.TheoryQuestions.Select(q=>q.QuestionId).Any(a => a == p.QuestionId))).Where(p => !p.HasDependent)],
                    _ => _nonDependentQuestions
                };
            }
            else
            {
                switch (Type)
                {
                    case QuestionType.Objective:

                        // Question ids are collected first so the store query only has to test
                        // membership against this list.
                        var qnsList = _exam.ObjectiveQuestions.Select(p => p.QuestionId).ToList();

                        // Non-moderators get plain objective questions copied into the moderation
                        // model shape, including answer and options, so the same partial can
                        // render them.
                        _nonDependentQuestions.AddRange((await QuestionDb.Select(p => qnsList.Any(a => a == p.Id) && p.HasDependent == false)).Select(a => new ObjectiveQuestionModerationModel
                        {
                            ExamId = _exam.Id,
                            QuestionId = a.Id,
                            Answer = a.Answer,
                            Option1 = a.Option1,
                            Option2 = a.Option2,
                            Option3 = a.Option3,
                            Option4 = a.Option4,
                            HasDependent = a.HasDependent,
                            DependentQuestionId = a.DependentQuestionId,
                            Question = a.Question,

                            LastModified = a.LastModified,
                        }));
                        break;
                    case QuestionType.Theory:
                        var qnsList2 = _exam.TheoryQuestions.Select(p => p.QuestionId).ToList();

                        // Theory questions carry no answer or options, so only the text,
                        // dependency fields and timestamp are copied.
                        _nonDependentQuestions.AddRange((await TheoryQuestionDb.Select(p => qnsList2.Any(a => a == p.Id) && p.HasDependent == false))
                            .Select(a => new ObjectiveQuestionModerationModel()
                            {
                                ExamId = _exam.Id,
                                QuestionId = a.Id,
                                HasDependent = a.HasDependent,
                                DependentQuestionId = a.DependentQuestionId,
                                Question = a.Question,

                                LastModified = a.LastModified,
                            }));
                        break;
                }

            }

            // The count comes from the full list before any page is loaded, so the pager shows
            // every question even though only one is held.
            _count = _nonDependentQuestions.Count;
            // Page 0 is the first question; an empty list gives an empty page.
            _questionsList = await GetQuestions(0);
            

            _isVisible = true;
        }
        #endregion

        #region grid Methods
        private async Task PageChanged(PagerEventArgs args)
        {
            _questionsList = await GetQuestions(args.PageIndex);
            // Re-renders through the component's dispatcher so the newly loaded question is shown.
            await this.InvokeAsync(StateHasChanged);
        }

        private async Task<IEnumerable<ObjectiveQuestionModerationModel>> GetQuestions(int index)
        {
            // Stops an empty list from being indexed.
            if (_nonDependentQuestions.Count <= 0) return [];

            // Relies on index being below the list count, which holds while the pager Count equals
            // that count.
            var qnsId = _nonDependentQuestions[index].QuestionId;

            // Read-only users get a fresh read from the plain question store on every page change.
            if (!_canModerate)
            {
                ObjectiveQuestionModerationModel? qnsData;

                switch (Type)
                {
                    case QuestionType.Objective:

                        var qns = await QuestionDb.SelectOne(p => p.Id == qnsId);

                        if (qns == null)
                        {
                            // Broadcasts the alert to whatever is registered for AlertDisplayModel
                            // on the default messenger, then leaves the page with an empty result.
                            IMessengerExtensions.Send(WeakReferenceMessenger.Default, new AlertDisplayModel()
                            {
                                AllowClose = false,
                                AlertStyle = AlertStyle.Info,
                                Variant = Variant.Filled,
                                Message = "Error getting question"
                            });
                            NavManager.NavigateTo("/Examination/Dashboard");
                            return [];
                        }

                        qnsData = new ObjectiveQuestionModerationModel
                        {
                            Question = qns.Question,
                            DependentQuestionId = qns.DependentQuestionId,
                            Answer = qns.Answer,
                            ExamId = _exam!.Id,
                            HasDependent = qns.HasDependent,
                            QuestionId = qns.Id,
                            Option1 = qns.Option1,
                            Option2 = qns.Option2,
                            Option3 = qns.Option3,
                            Option4 = qns.Option4,
                            LastModified = qns.LastModified
                        };

                        return [qnsData];

                    case QuestionType.Theory:

                        var qns2 = await TheoryQuestionDb.SelectOne(p => p.Id == qnsId);

                        if (qns2 == null)
                        {
                            IMessengerExtensions.Send(WeakReferenceMessenger.Default, new AlertDisplayModel()
                            {
                                AllowClose = false,
                                AlertStyle = AlertStyle.Info,
                                Variant = Variant.Filled,
                                Message = "Error getting question"
                            });
                            NavManager.NavigateTo("/Examination/Dashboard");
                            return [];
                        }

                        qnsData = new ObjectiveQuestionModerationModel
                        {
                            Question = qns2.Question,
                            DependentQuestionId = qns2.DependentQuestionId,
                            ExamId = _exam!.Id,
                            HasDependent = qns2.HasDependent,
                            QuestionId = qns2.Id,
                            LastModified = qns2.LastModified
                        };
                        return [qnsData];

                    default:
                        return [];
                }
            }

            // Moderators get the moderation record reread by QuestionId, so changes saved through
            // the partial appear when paging back to it.
            var singleQns = await ModerationQnsDb.SelectOne(p => p.QuestionId == qnsId);


            // A missing record means the local moderation store lacks this question; the user is
            // asked to synchronise and sent to the moderator team page.
            if (singleQns == null)
            {
                IMessengerExtensions.Send(WeakReferenceMessenger.Default, new AlertDisplayModel()
                {
                    AllowClose = false,
                    AlertStyle = AlertStyle.Info,
                    Variant = Variant.Filled,
                    Message = "Kindly synchronise question with server"
                });
                NavManager.NavigateTo("/Examination/ModeratorTeam");
                return [];
            }

            return [singleQns];
        }

        #endregion
        
        #region ExamModified
        private async Task ExamModified()
        {
            // Rereads the exam so every partial receives the updated copy on the next render.
            _exam = await ModerateExamDb.SelectOne(p => p.Id == ExamId);

            await this.InvokeAsync(StateHasChanged);
        }
        #endregion
    }
}
