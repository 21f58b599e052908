/*
 * A routable Blazor page for preparing one exam's objective or theory questions, where the exam
 * comes from the Guid route segment and the question kind from the int segment. The render tree
 * shows a heading and then the display component that matches Type, passing it the current ExamId
 * and taking changes back through ExamIdChanged. On first load, if a moderated exam with this id
 * exists locally, any unsynchronised objective or theory questions are pushed through the sync
 * service while a loader message is broadcast.
 */
using Galrotro.UILibrary.Components.AAAComponent;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;

namespace Galrotro.UILibrary.Components.Pages.Examination
{
    /// <summary>
    /// The int route segment is bound to the QuestionType parameter Type, so the URL alone selects
    /// which question display is rendered.
    /// </summary>
    [Authorize, Route("/Examination/AddQuestion/{Id:guid}/{Type:int}")]
    public class PrepareExam : ComponentBase
    {
        [Parameter] public Guid Id { get; set; }
        [Parameter] public QuestionType Type { get; set; }
        /// <summary>
        /// Two-way bound with the child display: passed down on each render and overwritten by the
        /// child's ExamIdChanged callback.
        /// </summary>
        private ExamId _examId;

        [Inject] private IClientServerSynchronization Sync { get; set; }
        [Inject] private ILocalDataAccess<ModerateExamModel> ModerateExamDb { get; set; }
        [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; }
        [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Prepare Examination | CA")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenFieldset>(3);
            builder.AddComponentParameter(4, "Text", "Prepare " + Type.DisplayName() + " Examination | CA");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "h5 text-start fw-bold mb-2");
                content.AddContent(8, "View ");
                content.AddContent(9, Type.DisplayName());
                content.AddContent(10, " Questions");
                content.CloseElement();

                // Only Objective and Theory produce a display; any other Type value renders the
                // heading alone. The early return stops the Theory check from running once the
                // objective display is added.
                if (Type == QuestionType.Objective)
                {
                    content.OpenComponent<QuestionDisplayComponent>(11);
                    content.AddComponentParameter(12, "DisplayType", QuestionDisplayType.Exam);
                    content.AddComponentParameter(13, "HideClassSelector", true);
                    content.AddComponentParameter(14, "ExamId", _examId);
                    // Storing the child's value here means the next render passes the same ExamId
                    // back down instead of the one built from the route.
                    content.AddComponentParameter(15, "ExamIdChanged", EventCallback.Factory.Create<ExamId>(this, value => _examId = value));
                    content.CloseComponent();
                    return;
                }

                if (Type == QuestionType.Theory)
                {
                    content.OpenComponent<TheoryQuestionDisplay>(16);
                    content.AddComponentParameter(17, "DisplayType", QuestionDisplayType.Exam);
                    content.AddComponentParameter(18, "HideClassSelector", true);
                    content.AddComponentParameter(19, "ExamId", _examId);
                    content.AddComponentParameter(20, "ExamIdChanged", EventCallback.Factory.Create<ExamId>(this, value => _examId = value));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Records the route Id that _examId was last built from, so a parameter update carrying
        /// the same Id keeps any ExamId the child has set.
        /// </summary>
        private Guid _loadedId;

        protected override void OnParametersSet()
        {
            // On the first pass _loadedId is the default Guid, so a non-empty Id always rebuilds
            // _examId here; later passes rebuild it only when navigation changes the Id.
            if (Id != _loadedId)
            {
                _loadedId = Id;
                _examId = new ExamId(Id);
            }
            base.OnParametersSet();
        }

        protected override async Task OnInitializedAsync()
        {
            _examId = new ExamId(Id);
            var model = await ModerateExamDb.SelectOne((p) => p.Id == _examId);
            if (model != null)
            {
                // Both counts cover every unsynchronised question in the local store, not only
                // this exam's.
                var count = await QuestionDb.SearchCount(p => p.IsSynchronize == false);
                var theoryCount = await TheoryQuestionDb.SearchCount(p => p.IsSynchronize == false);
                if (count > 0 || theoryCount > 0)
                {
                    // The loader is shown only when there is something to sync, and the finally
                    // block hides it even if a sync call throws.
                    WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
                    try
                    {
                        if (count > 0)
                            await Sync.SynchroniseQuestion();
                        if (theoryCount > 0)
                            await Sync.SynchroniseTheoryQuestion();
                    }
                    finally
                    {
                        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });
                    }
                }
                await base.OnInitializedAsync();
            }
        }
    }
}
