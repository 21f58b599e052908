/*
 * Loads the exams for the current session and term into _termExamination and then asks the
 * component to re-render. Which exams are loaded depends on the role flags: ShowExamination maps
 * every encrypted exam, the moderator path shows exams sent for moderation, and the teacher path
 * shows exams for the teacher's own subjects. SessionVariables supplies the session, term and user
 * ids that every query filters on. Both the moderator and teacher paths compare question ids held
 * on each exam against the question records stored locally. When the counts differ, they start a
 * synchronisation through Sync.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.AAAComponent;

#nullable disable

public partial class ExamDashboardComponent : ComponentBase
{
    private async Task SetUp()
    {
        // This query runs before the role check, but its result is read only by the
        // ShowExamination branch.
        _encryptExamList = await EncryptExamDb.Select(p => p.SessionId == SessionVariables.SessionId && p.TermId == SessionVariables.TermId);

        if (ShowExamination)
        {
            // A fresh list is assigned so that repeated calls replace earlier results instead of
            // appending to them.
            _termExamination = [];
            foreach (var item in _encryptExamList)
            {
                _termExamination.Add(Functions.MapData<EncryptExaminationModel, ModerateExamModel>(item));
            }
        }
        else if (IsModerator)
        {
            ModerationTeamModel moderationSubjectList = await ModeratorTeamDb.SelectOne(p => p.UserId == SessionVariables.UserId);
            // A user with no moderation team record sees an empty list, and the method still
            // reaches the re-render at the end.
            if (moderationSubjectList == null)
            {
                _termExamination = [];
            }
            else
            {
                List<ModerateExamModel> moderationItemCollection = await ExamModerateDb.Select
                (
                    p => p.SessionId == SessionVariables.SessionId
                    && p.TermId == SessionVariables.TermId
                    && p.IsSentForModeration == true
                );
                if (moderationItemCollection.Count > 0)
                {
                    foreach (var moderationItem in moderationItemCollection)
                    {
                        List<QuestionId> qnsObjList = moderationItem.ObjectiveQuestions.Select(p => p.QuestionId).ToList();
                        List<QuestionId> qnsTheoryList = moderationItem.TheoryQuestions.Select(p => p.QuestionId).ToList();
                        // The same include list, built from QuestionId and HasDependent, is passed
                        // to both the objective and the theory lookups below.
                        var includes = Functions.GetIncludes<ObjectiveQuestionModerationModel>([p => p.QuestionId, p => p.HasDependent]);
                        // HasDependent is filtered in memory after the query returns, so only
                        // questions with dependents end up marking the exam.
                        List<ObjectiveQuestionModerationModel> moderatableQnsObjList = (await ModerateQuestionDb.Include
                            (
                                p => qnsObjList.Any(questionId => questionId == p.QuestionId),
                                includes
                            )).Where(p => p.HasDependent)
                            .ToList();
                        // Theory ids are looked up in the same ModerateQuestionDb collection as
                        // objective ids.
                        List<ObjectiveQuestionModerationModel> moderatableQnsTheoryList = (await ModerateQuestionDb.Include
                            (
                                p => qnsTheoryList.Any(questionId => questionId == p.QuestionId),
                                includes
                            )).Where(p => p.HasDependent)
                            .ToList();

                        foreach (var qnsId in moderatableQnsObjList)
                        {
                            // FindIndex returns -1 when the id is absent, and the check below
                            // skips that case.
                            var qnsIndex = moderationItem.ObjectiveQuestions.FindIndex(p => p.QuestionId == qnsId.QuestionId);
                            if (qnsIndex >= 0)
                            {
                                var thisQns = moderationItem.ObjectiveQuestions[qnsIndex];
                                // The with expression yields a new instance, so writing it back
                                // into the list is what keeps the flags on the exam.
                                moderationItem.ObjectiveQuestions[qnsIndex] = thisQns with { IsModerated = true, HasDependent = true };
                            }
                        }

                        foreach (var qnsId in moderatableQnsTheoryList)
                        {
                            var qnsIndex = moderationItem.TheoryQuestions.FindIndex(p => p.QuestionId == qnsId.QuestionId);
                            if (qnsIndex >= 0)
                            {
                                var thisQns = moderationItem.TheoryQuestions[qnsIndex];
                                moderationItem.TheoryQuestions[qnsIndex] = thisQns with { IsModerated = true, HasDependent = true };
                            }
                        }

                        // Every exam sent for moderation is saved, even when neither loop changed
                        // a question.
                        await ExamModerateDb.Update(moderationItem);
                    }
                }
                // The access filter runs after the updates, so every sent exam is updated but only
                // the matching ones are shown. For example, Access holding class A Maths keeps a
                // class A Maths exam and drops a class A English exam.
                _termExamination = moderationItemCollection.Where((p) => moderationSubjectList.Access.Exists(a => a.ClassId == p.ClassId && a.SubjectId == p.SubjectId)).ToList();

                foreach (var item in _termExamination)
                {
                    // Each exam gets its own 60-second token, which bounds the background sync
                    // started for it.
                    CancellationTokenSource tokenSource = new(TimeSpan.FromSeconds(60));
                    CancellationToken cancellationToken = tokenSource.Token;

                    List<QuestionId> objIds = item.ObjectiveQuestions.Select(moderationQuestionIdModel => moderationQuestionIdModel.QuestionId).ToList();
                    List<QuestionId> theoryIds = item.TheoryQuestions.Select(moderationQuestionIdModel => moderationQuestionIdModel.QuestionId).ToList();

                    long objQnsQty = await ModerateQuestionDb.SearchCount(p => objIds.Any(questionId => questionId == p.QuestionId));
                    long theoryQty = await ModerateQuestionDb.SearchCount(p => theoryIds.Any(questionId => questionId == p.QuestionId));

                    // An exam listing 10 objective ids while only 8 matching records exist
                    // triggers a resync of that exam. Any mismatch in either direction counts, not
                    // only a shortfall.
                    if (objIds.Count != objQnsQty || theoryIds.Count != theoryQty)
                    {
                        // The sync is not awaited, so the loop goes on to the next exam at once.
                        Sync.ProcessIndividualModerateExam(item, cancellationToken).SafeFireAndForget();
                    }
                }
            }
        }
        else
        {
            _termExamination = [];
            // The teacher's subject assignment is scoped to the current session, term and user.
            TeachersSubjectModel teacher = await TeacherSubjectDb.SelectOne(p => p.SessionId == SessionVariables.SessionId
                && p.TermId == SessionVariables.TermId
                && p.TeacherId == SessionVariables.UserId);
            if (teacher != null)
            {
                List<ModerateExamModel> eCollection = await ExamModerateDb.Select
                (
                    p => p.SessionId == SessionVariables.SessionId
                    && p.TermId == SessionVariables.TermId
                );
                if (eCollection.Count > 0)
                {
                    _termExamination = eCollection.Where((p) => teacher.Subjects.Exists(a => a.ClassId == p.ClassId && a.SubjectId == p.SubjectId)).ToList();

                    List<QuestionId> objQnsIds = [];
                    // Exams whose objective list is null add no ids instead of throwing.
                    _termExamination.ForEach(p => objQnsIds.AddRange(p.ObjectiveQuestions?.Select(moderationQuestionIdModel => moderationQuestionIdModel.QuestionId) ?? []));

                    List<QuestionId> theoryQnsIds = [];
                    foreach (var exam in _termExamination)
                    {
                        theoryQnsIds.AddRange(exam.TheoryQuestions?.Select(moderationQuestionIdModel => moderationQuestionIdModel.QuestionId) ?? []);
                    }

                    long objQnsQty = await QuestionDb.SearchCount(p => objQnsIds.Any(questionId => questionId == p.Id));

                    // Only a shortfall of local records triggers this sync, and unlike the
                    // moderator path it is awaited before continuing.
                    if (objQnsIds.Count > objQnsQty)
                    {
                        await Sync.SynchroniseQuestion();
                    }

                    long theoryQty = await TheoryQuestionDb.SearchCount(p => theoryQnsIds.Any(questionId => questionId == p.Id));

                    if (theoryQnsIds.Count > theoryQty)
                    {
                        await Sync.SynchroniseTheoryQuestion();
                    }
                }
            }
            else
            {
                // Returning here skips the re-render, leaving _termExamination as the empty list
                // assigned above.
                return;
            }
        }

        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, because this method may
        // resume after awaits off that context.
        await InvokeAsync(StateHasChanged);
    }
}
