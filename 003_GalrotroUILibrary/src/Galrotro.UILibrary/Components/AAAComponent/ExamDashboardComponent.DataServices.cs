/*
 * Loads the active examinations and the teacher's session subject. Once an exam is picked by its
 * encrypted id, it fills per-teacher lists of objective and theory question moderations, narrowed
 * to the course outline held in ExamSetupState. GetModerationTeam takes its data from one of three
 * sources: the existing moderation records when the moderation team lookup succeeds; otherwise the
 * lecturer-wide listing of approved questions; and, when that call is not executed, the listed
 * question moderations grouped by proposed head and owner. The moderator then marks entries
 * accepted, rejected or unmoderated, one at a time through ModerateExam or in bulk through
 * MultipleModerateExam. Only the bulk path keeps _NumberOfQuestion in step, and ActionExam sends a
 * decision on a whole moderation record to the question service.
 */
using Galrotro.UILibrary.Components.DialogComponent;
using Galrotro.UILibrary.Services.DataService.ExaminationDataService;
using Galrotro.UILibrary.Services.DataService.QuestionDataService;
using Galrotro.UILibrary.Services.DataService.SessionServices;
using Galrotro.UILibrary.Services.StateManagementServices;
using Galrotro.UILibrary.Shared;
using CommonLibrary.Enums;
using CommonLibrary.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;

namespace Galrotro.UILibrary.Components.AAAComponent
{
    [Authorize]
    public partial class ExamDashboardComponent : ComponentBase
    {
        /// <summary>
        /// Blazor fills these before OnInitializedAsync runs. The methods below dereference them
        /// with the null-forgiving operator and never check them for null.
        /// </summary>
        [Inject] public IExaminationDataService? ExaminationDataService { get; set; }
        [Inject] public IQuestionDataService? QuestionDataService { get; set; }
        [Inject] public ILoginDataService? LoginDataService { get; set; }
        [Inject] public ICurrentEntityData? CurrentEntityData { get; set; }
        [Inject] public ISessionDataService? SessionDataService { get; set; }

        /// <summary>
        /// Supplies SelectedCurriculumOfCourse.CourseOutlineId, which narrows the question lists
        /// below. The theory lists built in the two fallback branches of GetModerationTeam are the
        /// exception.
        /// </summary>
        [Inject] public ExamSetupState? ExamSetupState { get; set; }

        [CascadingParameter] public DialogHost? DialogHost { get; set; }

        /// <summary>
        /// Holds only examinations whose IsActive is true. GetModerationTeam looks exams up here by
        /// EncryptedId, so an inactive exam's id is not found.
        /// </summary>
        public List<EncryptExaminationModel> AllExaminations { get; set; } = new();

        public ModerationTeamModel SelectedModerationTeamModel { get; set; } = new();

        public TeachersSubjectModel TeachersSubjectModel { get; set; } = new();
        public EncryptExaminationModel SelectedExaminationModel { get; set; } = new();

        /// <summary>
        /// Raw moderation records from the team branch of GetModerationTeam. GetModerationTeam does
        /// not clear this list, so it keeps earlier records when a later selection takes a fallback
        /// branch.
        /// </summary>
        public List<ModerateExamModel> _ExamModels { get; set; } = new();
        /// <summary>
        /// Approved objective questions. In the team branch the count covers every record
        /// regardless of record status and is limited to the selected outline. In the first
        /// fallback it is not limited to the outline, and the second fallback leaves it unchanged.
        /// </summary>
        public int _ExamQuestionCount { get; set; }

        /// <summary>
        /// Ordering keys, applied in list order: number of moderations, then course outline, then
        /// id.
        /// </summary>
        public List<Expression<Func<ObjectiveQuestionModerationModel, object>>> ObjectiveOrderQueries = new()
        {
            x => x.NumberOfModeration, x => x.CourseOutlineId, x => x.Id
        };

        /// <summary>
        /// Uses the same keys and the same element type as the objective list.
        /// </summary>
        public List<Expression<Func<ObjectiveQuestionModerationModel, object>>> TheoryOrderQueries = new()
        {
            x => x.NumberOfModeration, x => x.CourseOutlineId, x => x.Id
        };

        /// <summary>
        /// Each entry carries its questions in ObjectiveQuestionModels, plus the IsSelected,
        /// IsAccepted and ModerationAction flags that the moderation methods change.
        /// </summary>
        public List<ObjectiveQuestionModerationModel> _ObjectivequestionModels { get; set; } = new();
        public List<TheoryQuestionModerationModel> _TheoryQuestionModels { get; set; } = new();
        public List<ObjectiveQuestionModerationModel> _ObjectivequestionModelsReplace { get; set; } = new();
        public List<TheoryQuestionModerationModel> _TheoryQuestionModelsReplace { get; set; } = new();
        public List<ObjectiveQuestionModerationModel> _ObjectivequestionModelsAdd { get; set; } = new();
        public List<TheoryQuestionModerationModel> _TheoryQuestionModelsAdd { get; set; } = new();
        /// <summary>
        /// Objective questions still open for acceptance. MultipleModerateExam subtracts the
        /// question counts of the entries it accepts and adds them back when an accepted entry is
        /// unmoderated or rejected.
        /// </summary>
        public int _NumberOfQuestion { get; set; }
        public bool _ApproveExam { get; set; }

        /// <summary>
        /// Set only while GetModerationTeam loads.
        /// </summary>
        private bool _IsLoading { get; set; } = false;

        protected override async Task OnInitializedAsync()
        {
            await GetAllExaminations();
            await GetUserSelectedTeachersSubject();
            // Reads the selected exam as it stands at initialisation. GetModerationTeam sets both
            // values again from the picked exam.
            _NumberOfQuestion = SelectedExaminationModel.TotalNumberOfObjectivesToSetFor;
            _ApproveExam = SelectedExaminationModel.ApprovalType == ApprovalType.Autonomous;
        }

        public async Task GetUserSelectedTeachersSubject()
        {
            var result = await SessionDataService!.GetTeacherSubjectSession();
            // A failed or empty session result keeps the current TeachersSubjectModel.
            if (!result.Executed || result.Result is null) return;
            TeachersSubjectModel = result.Result;
        }

        public async Task GetAllExaminations()
        {
            var result = await ExaminationDataService!.GetAllExaminations();
            if (!result.Executed || result.Result is null) return;
            // A failed call keeps the previous list; otherwise inactive exams are dropped.
            AllExaminations = result.Result.Where(x => x.IsActive).ToList();
        }

        public async Task GetModerationTeam(string examEncryptedId)
        {
            // Clearing first means the early return below leaves both lists empty instead of
            // showing the previous exam's questions.
            _ObjectivequestionModels.Clear();
            _TheoryQuestionModels.Clear();
            _IsLoading = true;
            var examinationResult = AllExaminations.Where(x => x.EncryptedId == examEncryptedId).FirstOrDefault();
            // An unknown id returns here with the lists already cleared and _IsLoading still true.
            if (examinationResult is null) return;
            SelectedExaminationModel = examinationResult;
            // The acceptance budget restarts for each picked exam: an exam set for 30 objectives
            // gives 30.
            _NumberOfQuestion = SelectedExaminationModel.TotalNumberOfObjectivesToSetFor;
            _ApproveExam = SelectedExaminationModel.ApprovalType == ApprovalType.Autonomous;
            var result = await ExaminationDataService!
                .GetModerationTeamByExaminationId(SelectedExaminationModel.Id);
            // A successful, non-null team lookup uses the stored moderation records; anything else
            // falls back to the question listings.
            if (result.Executed && result.Result is not null)
            {
                SelectedModerationTeamModel = result.Result;

                var getAllQuestionModerations = await QuestionDataService!
                    .GetAllQuestionModerationByExaminationId(SelectedExaminationModel.Id);
                if (getAllQuestionModerations.Executed && getAllQuestionModerations.Result is not null)
                {
                    _ExamModels = getAllQuestionModerations.Result;
                    // Keeps records whose status is neither Pending nor Approved, flattens their
                    // objective moderations and keeps those in the selected outline. Example: a
                    // Rejected record with 3 moderations, 2 of them in the outline, plus an
                    // Approved record gives 2 entries.
                    var objectiveQuestionModeration = getAllQuestionModerations.Result
                        .Where(x => x.QuestionModerationStatus
                        is not QuestionModerationStatus.Pending
                        and not QuestionModerationStatus.Approved)
                        .SelectMany(x => x
                        .ObjectiveQuestionModerations)
                        .Where(x => x.CourseOutlineId == ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId)
                        .ToList();

                    // Counts across all records, including Pending and Approved ones, but only
                    // questions whose own status is Approved and that sit in the selected outline.
                    _ExamQuestionCount = getAllQuestionModerations.Result.SelectMany(x => x
                    .ObjectiveQuestionModerations).Where(x => x.QuestionStatus == QuestionStatus.Approved && x.CourseOutlineId == ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId).Count();

                    // Assigns only a non-empty result, so an empty one leaves the list cleared.
                    if (objectiveQuestionModeration.Count != 0)
                    {
                        _ObjectivequestionModels = objectiveQuestionModeration;
                    }

                    // Applies the same record filter as the objective query; filtering inside
                    // SelectMany gives the same result as filtering after it.
                    var theoryQuestionModeration = getAllQuestionModerations.Result
                       .Where(x => x.QuestionModerationStatus
                       is not QuestionModerationStatus.Pending
                       and not QuestionModerationStatus.Approved)
                       .SelectMany(x => x.TheoryQuestionModerations
                       .Where(x => x.CourseOutlineId == ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId))
                       .ToList();
                    if (theoryQuestionModeration.Count != 0)
                    {
                        _TheoryQuestionModels = theoryQuestionModeration;
                    }

                }
            }
            else
            {
                // Fallback when there is no usable team result; this requests page 0 of the
                // lecturer-wide listing.
                var resultTeacher = await QuestionDataService!
                     .GetListedPageAndTheoryQuestionModerationByAllLecturerAsync(SelectedExaminationModel.Id, 0);
                if (resultTeacher.Executed && resultTeacher is not null)
                {
                    // This branch uses only approved questions. The count on the next line is
                    // taken before any outline filtering.
                    var objectiveQuestionModeration = resultTeacher.Result!.ObjectiveQuestion.Data.Where(x => x.QuestionStatus == QuestionStatus.Approved).ToList();
                    _ExamQuestionCount = resultTeacher.Result!.ObjectiveQuestion.Data.Where(x => x.QuestionStatus == QuestionStatus.Approved).ToList().Count;
                    var theoryQuestionModeration = resultTeacher.Result!.TheoryQuestion.Data.Where(x => x.QuestionStatus == QuestionStatus.Approved).ToList();

                    if (objectiveQuestionModeration.Count != 0)
                    {
                        // Builds one entry per question owner. Owners missing from the exam's
                        // moderation team are skipped. Example: owners T1 and T2 with only T1 in
                        // the team give one entry, for T1.
                        foreach (var item in objectiveQuestionModeration!
                            .GroupBy(x => x.OwnerId))
                        {
                            var teacher = SelectedExaminationModel.ExaminationModerationTeamModels
                            .Where(x => x.TeacherId == item.Key)
                            .FirstOrDefault();
                            if (teacher is null)
                            {
                                continue;
                            }
                            else
                            {
                                var listedExam = new List<ObjectiveQuestionModerationModel>();
                                // Keeps only questions in the selected outline. A teacher with
                                // none there still gets an entry with an empty list, which counts
                                // as zero in MultipleModerateExam.
                                foreach (var itemCourse in item.GroupBy(x => x.CourseOutlineId))
                                {
                                    if (itemCourse.Key != ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        listedExam.AddRange(itemCourse.Where(x => x.CourseOutlineId == ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId)
                                         .ToList());
                                    }
                                }
                                // New entries start unselected, not accepted and unmoderated.
                                _ObjectivequestionModels.Add(new()
                                {
                                    TeacherModel = teacher.TeacherModel,
                                    ObjectiveQuestionModels = listedExam,
                                    IsAccepted = false,
                                    IsSelected = false,
                                    ModerationAction = ModerationAction.IsUnmoderated
                                });
                            }

                        }
                    }
                    if (theoryQuestionModeration.Count != 0)
                    {
                        // Theory questions are grouped by owner only. No outline filter is
                        // applied, so each entry holds all of that owner's approved theory
                        // questions.
                        foreach (var item in theoryQuestionModeration!
                               .GroupBy(x => x.OwnerId))
                        {
                            var teacher = SelectedExaminationModel.ExaminationModerationTeamModels
                            .Where(x => x.TeacherId == item.Key)
                            .FirstOrDefault();
                            if (teacher is null)
                            {
                                continue;
                            }

                            _TheoryQuestionModels.Add(new()
                            {
                                TeacherModel = teacher.TeacherModel,
                                TheoryQuestionModels = item.ToList(),
                                IsAccepted = false,
                                IsSelected = false,
                                ModerationAction = ModerationAction.IsUnmoderated
                            });
                        }
                    }
                }
                else
                {
                    // Second fallback, used when the lecturer-wide call is not executed. Its
                    // questions are not filtered by approval status.
                    var resultTeacherModeration = await QuestionDataService!
                     .GetListedPageAndTheoryQuestionModerationAsync(SelectedExaminationModel.Id, 0);
                    if (resultTeacherModeration.Executed && resultTeacherModeration is not null)
                    {
                        var objectiveQuestionModeration = resultTeacherModeration.Result!.ObjectiveQuestion.Data;
                        var theoryQuestionModeration = resultTeacherModeration.Result!.TheoryQuestion.Data;

                        if (objectiveQuestionModeration.Count != 0)
                        {
                            // Grouping by the proposed head and owner pair means one owner under
                            // two proposed heads yields two entries. The teacher is still matched
                            // by owner alone.
                            foreach (var item in objectiveQuestionModeration!
                                .GroupBy(x => new { x.ProposedHodId, x.OwnerId }))
                            {
                                var teacher = SelectedExaminationModel.ExaminationModerationTeamModels
                                    .Where(x => x.TeacherId == item.Key.OwnerId)
                                    .FirstOrDefault();
                                if (teacher is null)
                                {
                                    continue;
                                }
                                var listedExam = new List<ObjectiveQuestionModerationModel>();
                                foreach (var itemCourse in item.GroupBy(x => x.CourseOutlineId))
                                {
                                    if (itemCourse.Key != ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        listedExam.AddRange(itemCourse.Where(x => x.CourseOutlineId == ExamSetupState!.SelectedCurriculumOfCourse.CourseOutlineId)
                                         .ToList());
                                    }
                                }

                                // ProposeHodModel comes from the teacher's moderation team rather
                                // than from the group key, and ModerationTeamModel is assumed
                                // non-null.
                                _ObjectivequestionModels.Add(new()
                                {
                                    ProposeHodModel = teacher.ModerationTeamModel!.ProposeHodModel,
                                    TeacherModel = teacher.TeacherModel,
                                    ObjectiveQuestionModels = listedExam,
                                    IsAccepted = false,
                                    IsSelected = false,
                                    ModerationAction = ModerationAction.IsUnmoderated
                                });
                            }
                        }

                        if (theoryQuestionModeration.Count != 0)
                        {

                            // As in the first fallback, theory questions are not narrowed to the
                            // selected outline.
                            foreach (var item in theoryQuestionModeration!
                                .GroupBy(x => new { x.ProposedHodId, x.OwnerId }))
                            {
                                var teacher = SelectedExaminationModel.ExaminationModerationTeamModels
                                    .Where(x => x.TeacherId == item.Key.OwnerId)
                                    .FirstOrDefault();
                                if (teacher is null)
                                {
                                    continue;
                                }
                                _TheoryQuestionModels.Add(new()
                                {
                                    ProposeHodModel = teacher.ModerationTeamModel!.ProposeHodModel,
                                    TeacherModel = teacher.TeacherModel,
                                    TheoryQuestionModels = item.ToList(),
                                    IsAccepted = false,
                                    IsSelected = false,
                                    ModerationAction = ModerationAction.IsUnmoderated
                                });
                            }
                        }

                    }
                }
            }
            // Reached on every path except the unknown-id return near the top.
            _IsLoading = false;
        }

        /// <summary>
        /// Sends a decision on one moderation record to the question service. A dialog appears only
        /// when the call executes: IsAccepted is reported as Accepted and any other action as
        /// Reject. No local list is reloaded afterwards.
        /// </summary>
        public async Task ActionExam(ModerationAction moderationAction, ModerateExamModel moderateExamModel)
        {

            var result = (await QuestionDataService!
                    .UpdateActionModerateExam(moderateExamModel, moderationAction));
            if (result.Executed)
            {
                await ModalDialogComponent.Modal(DialogMessage.Message(result,
                    moderationAction == ModerationAction.IsAccepted ? Operations.Accepted : Operations.Reject));
            }
            return;
        }
        /// <summary>
        /// Changes the flags of a single entry without touching _NumberOfQuestion. A reject leaves
        /// IsSelected as it was, and actions other than the three handled ones change nothing. The
        /// method contains no await, so it completes synchronously.
        /// </summary>
        public async Task ModerateExam(ObjectiveQuestionModerationModel moderateQuestion, ModerationAction moderationAction)
        {
            if (moderationAction == ModerationAction.IsAccepted)
            {
                moderateQuestion.IsSelected = false;
                moderateQuestion.IsAccepted = true;
                moderateQuestion.ModerationAction = ModerationAction.IsAccepted;
            }
            else if (moderationAction == ModerationAction.IsRejected)
            {
                moderateQuestion.IsAccepted = false;
                moderateQuestion.ModerationAction = ModerationAction.IsRejected;

            }
            else if (moderationAction == ModerationAction.IsUnmoderated)
            {
                moderateQuestion.IsSelected = false;
                moderateQuestion.IsAccepted = false;
                moderateQuestion.ModerationAction = ModerationAction.IsUnmoderated;
            }
        }

        /// <summary>
        /// Applies one action to every selected objective entry whose current action differs from
        /// the target, and keeps the _NumberOfQuestion budget in step. It ends with a success
        /// dialog.
        /// </summary>
        public async Task MultipleModerateExam(ModerationAction moderationAction)
        {
            if (moderationAction == ModerationAction.IsAccepted)
            {
                // With no budget left, every selection is dropped and a failure dialog is shown,
                // with no entry changed. Only exactly zero stops here; a negative budget passes.
                if (_NumberOfQuestion == 0)
                {
                    _ObjectivequestionModels.ForEach(x => x.IsSelected = false);
                    StateHasChanged();
                    await ModalDialogComponent.Modal(DialogMessage.Message(Result.Failed(new() { Message = ("Questions Are Completed, Reset Your Moderation") }),
                       Operations.Selected));
                    return;
                }

                // The subtraction must come before the loop, because the loop turns the matched
                // entries into IsAccepted and the same filter would then match nothing. Example: a
                // budget of 20 with selected unmoderated entries of 5 and 8 questions leaves 7.
                // Nothing caps the result, so 20 with 25 selected gives -5.
                _NumberOfQuestion -= _ObjectivequestionModels.Where(x => x.IsSelected && x.ModerationAction
                   is ModerationAction.IsUnmoderated or ModerationAction.IsRejected).Sum(x => x.ObjectiveQuestionModels.Count);

                foreach (var item in _ObjectivequestionModels.Where(x => x.IsSelected && x.ModerationAction
                    is ModerationAction.IsUnmoderated or ModerationAction.IsRejected))
                {
                    item.ModerationAction = ModerationAction.IsAccepted;
                    item.IsSelected = false;
                    item.IsAccepted = true;
                }
            }
            else if (moderationAction == ModerationAction.IsUnmoderated)
            {
                // Only entries that were accepted return their question count to the budget;
                // rejected ones are just reset.
                foreach (var item in _ObjectivequestionModels.Where(x => x.IsSelected && x.ModerationAction
                   is ModerationAction.IsAccepted or ModerationAction.IsRejected))
                {
                    if (item.ModerationAction == ModerationAction.IsAccepted)
                        _NumberOfQuestion += item.ObjectiveQuestionModels.Count;
                    item.ModerationAction = ModerationAction.IsUnmoderated;
                    item.IsSelected = false;
                    item.IsAccepted = false;
                }
            }
            else if (moderationAction == ModerationAction.IsRejected)
            {
                // Rejecting an accepted entry frees its questions; rejecting an unmoderated one
                // leaves the budget unchanged.
                foreach (var item in _ObjectivequestionModels.Where(x => x.IsSelected && x.ModerationAction
                     is ModerationAction.IsAccepted or ModerationAction.IsUnmoderated))
                {
                    if (item.ModerationAction == ModerationAction.IsAccepted)
                        _NumberOfQuestion += item.ObjectiveQuestionModels.Count;
                    item.ModerationAction = ModerationAction.IsRejected;
                    item.IsSelected = false;
                    item.IsAccepted = false;
                }
            }

            // The success dialog is shown even when no entry matched the selection.
            StateHasChanged();
            await ModalDialogComponent.Modal(DialogMessage.Message(Result.Ok(),
                Operations.Selected));
        }
    }
}
