/*
 * Code-behind for a routed page that requires authorization and takes a question type, plus an
 * optional dependent question GUID, from the URL. When a GUID is given, it looks up that question
 * in the objective or theory local store, chosen by type, and copies the question's class and
 * subject into private fields. The lookup runs once during initialization and again after every
 * render. Before each post-render lookup, a change of type since the previous render clears the
 * class and subject and raises a clear flag.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.Pages.Question
{
    [Authorize]
    [Route("/Question/DependentQns/{Type:int}")]
    [Route("/Question/DependentQns/{dependentQuestionId:guid}/{Type:int}")]
    public partial class DependentQuestion : ComponentBase
    {
        /// <summary>
        /// Local store for objective questions, queried by id when Type is Objective.
        /// </summary>
        [Inject]
        private ILocalDataAccess<QuestionModel> QuestionDb { get; set; }
        /// <summary>
        /// Local store for theory questions, queried by id when Type is Theory.
        /// </summary>
        [Inject]
        private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; }
        public class DependentQnsViewModel
        {
            public QuestionId DependentId { get; set; }
        }

        private ClassId _selectedClass;
        private SubjectId _selectedSubject;
        /// <summary>
        /// Type as seen on the previous after-render pass, used to detect that the route's type
        /// parameter changed.
        /// </summary>
        private QuestionType _previousQuestionType;
        /// <summary>
        /// Recomputed on every render: true only for a pass in which Type differed from the
        /// previous one.
        /// </summary>
        private bool _clearList;

        [Parameter] public QuestionType Type { get; set; }
        /// <summary>
        /// Guid.Empty, as on the route without a GUID segment, means no lookup is done.
        /// </summary>
        [Parameter] public Guid DependentQuestionId { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Reset values if type has changed
            if (Type != _previousQuestionType)
            {
                // Emptied so a class or subject picked under the old type is not carried into the
                // new one.
                _selectedClass = ClassId.Empty;
                _selectedSubject = SubjectId.Empty;

                _clearList = true;
            }
            else
            {
                _clearList = false;
            }
            // Saved after the comparison so the next render compares against this pass's type.
            _previousQuestionType = Type;

            // Check if the question exists in db
            if (DependentQuestionId != Guid.Empty)
            {
                // Wraps the route GUID in QuestionId so it can be compared with the models' Id.
                QuestionId qnsId = new(DependentQuestionId);
                // A type other than Objective or Theory matches no case and leaves the fields as
                // they are.
                switch (Type)
                {
                    case QuestionType.Objective:
                        QuestionModel? mcqResult = await QuestionDb.SelectOne(p => p.Id == qnsId);
                        // When no question matches, the fields keep their current values, which
                        // are Empty if just reset.
                        if (mcqResult != null)
                        {
                            _selectedClass = mcqResult.ClassId;
                            _selectedSubject = mcqResult.SubjectId;
                        }
                        break;
                    case QuestionType.Theory:
                        TheoryQuestionModel? theoryResult = await TheoryQuestionDb.SelectOne(p => p.Id == qnsId);
                        if (theoryResult != null)
                        {
                            _selectedClass = theoryResult.ClassId;
                            _selectedSubject = theoryResult.SubjectId;
                        }
                        break;
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnInitializedAsync()
        {
            // Same lookup as after rendering, done before the first render so the fields are
            // already set when the page first draws.
            if (DependentQuestionId != Guid.Empty)
            {
                QuestionId qnsId = new(DependentQuestionId);
                switch (Type)
                {
                    case QuestionType.Objective:
                        QuestionModel? mcqResult = await QuestionDb.SelectOne(p => p.Id == qnsId);
                        if (mcqResult != null)
                        {
                            _selectedClass = mcqResult.ClassId;
                            _selectedSubject = mcqResult.SubjectId;
                        }
                        break;
                    case QuestionType.Theory:
                        TheoryQuestionModel? theoryResult = await TheoryQuestionDb.SelectOne(p => p.Id == qnsId);
                        if (theoryResult != null)
                        {
                            _selectedClass = theoryResult.ClassId;
                            _selectedSubject = theoryResult.SubjectId;
                        }
                        break;
                }

            }
        }
    }
}
