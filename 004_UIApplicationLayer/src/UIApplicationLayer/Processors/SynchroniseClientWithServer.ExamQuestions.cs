/*
 * Brings the local moderation store for one exam up to date with a list of changed questions from
 * the server. It loads the local rows whose ids appear in that list and deletes every copy of any
 * question id stored more than once. Every id that then has no local row, or whose LastModified
 * fails the comparison, is queued for download. Queued ids are fetched from the
 * Question/Synchronise endpoint in batches of at most five, with up to five attempts per batch.
 * Each returned question is written locally as a fresh, unanswered, unmoderated record, and
 * isObjective picks the query type and response model.
 */
using System.Linq.Expressions;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors.Extensions;

namespace UIApplicationLayer.Processors;

public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    /// <summary>
    /// Only ids in changed are considered, and local rows for other questions are left alone; an
    /// empty changed list queues nothing and makes no server call.
    /// </summary>
    private async Task SynchroniseQuestions(ExamId examId, List<CommonQuestionModel> changed, bool isObjective)
    {
        // Filled in the order of changed, so the batches of five follow that order.
        List<QuestionId> idsToDownload = new();

        //look into the local data access and see if the question id we have is also found check to see if the time id is the same with the question id.
        //If for the same question id the lastmodified is different , we need to work on it since there is a chance that the already downloaded question id is now modified.
        List<Expression<Func<ObjectiveQuestionModerationModel, object>>> includes = CommonLibrary.Processor.Functions.GetIncludes<ObjectiveQuestionModerationModel>(p => p.QuestionId, p => p.LastModified
        );

        List<QuestionId> ids = changed.Select(p => p.Id).ToList();

        // Loads the local records whose QuestionId is one of ids, passing the QuestionId and
        // LastModified selectors built above as the includes.
        List<ObjectiveQuestionModerationModel> objectiveQuestionsWithModerations = await _moderatorQnsDb.Include(p => ids.Any(questionId => questionId == p.QuestionId), includes);

        // Enumerable.GroupBy reads the whole list before it yields the first group, so removing
        // entries from objectiveQuestionsWithModerations inside this loop does not disturb the
        // enumeration.
        foreach (var groupedObjectiveQuestion in objectiveQuestionsWithModerations.GroupBy(p => p.QuestionId))
        {

            List<ObjectiveQuestionModerationModel> temporaryAnswer = groupedObjectiveQuestion.ToList();
            //duplicates are here**** Duplicates are here
            if (temporaryAnswer.Count > 1)
            {
                // Loops over the copy in temporaryAnswer and deletes every copy, not all but one,
                // so the question has no local row left and is queued for download below.
                foreach (var p in temporaryAnswer)
                {
                    await HttpModelManipulations<ObjectiveQuestionModerationModel>.ClientDeletionProcessor(_moderatorQnsDb, p);
                    // Marks the in-memory object as deleted once the store deletion call has
                    // returned.
                    p.Id = -1;
                    p.EntryStatus = CommonLibrary.EntryFramework.EntryStatus.IsDeleted;
                    // Dropping it from the list makes the lookup below treat the question as never
                    // stored.
                    objectiveQuestionsWithModerations.Remove(p);
                }
            }
        }


        //Let us have a list of questions ids that we need to deal with.
        foreach (var question in changed)
        {
            var currentQuestion = objectiveQuestionsWithModerations.FirstOrDefault(p => p.QuestionId == question.Id);
            // A null row or a false comparison queues the id; only a local row whose LastModified
            // compares true is skipped.
            if (currentQuestion is null || currentQuestion.LastModified.CompareDateTimeOffset(question.LastModified) is false)
            {
                idsToDownload.Add(question.Id);
            }
        }


        // default(int) is 0, so the download runs only when at least one id was queued.
        if (idsToDownload.Count > default(int))
        {
            //ok now lets queue it as 5 by 5 as i said , even though the id is less than that , we will still query the server.
            for (int i = 0; ; )
            {

                // Declared inside the outer loop, so the attempt count starts again at 1 for each
                // batch.
                int counter = 1;
                var difference = idsToDownload.Count - i;

                if (difference > default(int))
                {
                    // With 12 queued ids this takes 5 at i=0, 5 at i=5 and 2 at i=10; at i=15
                    // difference is -3 and the loop ends.
                    List<QuestionId> candidateIds = idsToDownload.GetRange(i, difference > 5 ? 5 : difference);

                    if (candidateIds.Count > default(int))
                    {
                        // Repeats the same batch until a response is non-null or the fifth null
                        // response arrives.
                        for (; ; )
                        {

                            // A new 120-second timeout is made on each attempt, so every retry
                            // gets its own full window.
                            CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;

                            //we have still not tried them all.
                            if (isObjective)
                            {
                                // The objective path asks with IDsFetcher and gets QuestionModel,
                                // which carries the four options and the answer copied below.
                                var resultObjective = await _httpClient.HttpClientQuery<List<QuestionModel>>(new QuestionQueryModel
                                {
                                    QnsIds = candidateIds,
                                    QType = QuestionQueryModel.QueryType.IDsFetcher
                                }, "Question", "Synchronise", cancellationToken);
                                // Only null counts as failure; an empty list is accepted and the
                                // batch moves on.
                                if (resultObjective is not null)
                                {
                                    //we need to bulk write into the database.
                                    foreach (var item in resultObjective.Select(p => new ObjectiveQuestionModerationModel()
                                    {
                                        EntryStatus = CommonLibrary.EntryFramework.EntryStatus.Reset,
                                        Direction = CommonLibrary.DatabaseLayer.SqlClient.Utility.Insertion,
                                        ExamId = examId,
                                        QuestionId = p.Id,
                                        QuestionBankId = p.QuestionBankId,
                                        Instruction = p.Instruction,
                                        PassageLanguage = p.PassageLanguage,
                                        QuestionBankSubject = p.QuestionBankSubject,
                                        Submitted = false,
                                        IsModerated = false,
                                        SelectedOption = OptionId.None,
                                        Options = p.Options,
                                        Passage = p.Passage,
                                        PassageId = p.PassageId,
                                        Title = p.Title,
                                        SpecialCharacterTitle = p.SpecialCharacterTitle,
                                        SpecialCharacterPassage = p.SpecialCharacterPassage,
                                        QuestionBankSuggestions = p.QuestionBankSuggestions,
                                        WordingId = p.WordingId,
                                        Obedient = p.Obedient,
                                        Question = p.Question, Option1 = p.Option1, Option2 = p.Option2, Option3 = p.Option3, Option4 = p.Option4, Answer = p.Answer,
                                        HasDependent = p.HasDependent, DependentQuestionId = p.DependentQuestionId

                                    }))
                                    {
                                        // Records are written one at a time. EntryStatus Reset,
                                        // Direction Insertion, Submitted and IsModerated false and
                                        // SelectedOption None give each downloaded question a
                                        // blank moderation state for this examId.
                                        await _moderatorQnsDb.Update(item);
                                    }
                                    // Adds 5 even after a shorter last batch; the next difference
                                    // is then zero or below, which ends the loop.
                                    i += 5;
                                    break;
                                }
                                else
                                {
                                    // counter starts at 1, so this branch is reached on the fifth
                                    // null response.
                                    if (counter == 5)
                                    {
                                        //we tried it 5 times , we need to abort and then go to the next one.
                                        i = i + 5;
                                        // The batch's ids are dropped without being stored and are
                                        // not queued again during this call.
                                        break;
                                    }
                                    else
                                    {
                                        // i is unchanged, so continue asks for the same
                                        // candidateIds again.
                                        counter++;
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // The theory path uses IDsFetcherTheory and TheoryQuestionModel
                                // but still stores ObjectiveQuestionModerationModel. Its mapping
                                // sets only the shared fields, leaving Option1-4, Answer,
                                // WordingId, Obedient and QuestionBankSuggestions unset.
                                var resultTheory = await _httpClient.HttpClientQuery<List<TheoryQuestionModel>>(new QuestionQueryModel
                                {
                                    QnsIds = candidateIds,
                                    QType = QuestionQueryModel.QueryType.IDsFetcherTheory
                                }, "Question", "Synchronise", cancellationToken);
                                //we have still not tried them all.

                                if (resultTheory is not null)
                                {
                                    //we need to bulk write into the database.
                                    foreach (var item in resultTheory.Select(p => new ObjectiveQuestionModerationModel()
                                    {
                                        EntryStatus = CommonLibrary.EntryFramework.EntryStatus.Reset,
                                        Direction = CommonLibrary.DatabaseLayer.SqlClient.Utility.Insertion,
                                        ExamId = examId,
                                        QuestionId = p.Id,
                                        QuestionBankId = p.QuestionBankId,
                                        Instruction = p.Instruction,
                                        PassageLanguage = p.PassageLanguage,
                                        QuestionBankSubject = p.QuestionBankSubject,
                                        Submitted = false,
                                        IsModerated = false,
                                        SelectedOption = OptionId.None,
                                        Options = p.Options,
                                        Passage = p.Passage,
                                        PassageId = p.PassageId,
                                        Title = p.Title,
                                        SpecialCharacterTitle = p.SpecialCharacterTitle,
                                        SpecialCharacterPassage = p.SpecialCharacterPassage,
                                        Question = p.Question, HasDependent = p.HasDependent, DependentQuestionId = p.DependentQuestionId
                                    }))
                                    {
                                        // Same per-record write as the objective path, with the
                                        // same blank moderation state.
                                        await _moderatorQnsDb.Update(item);
                                    }
                                    // Moves to the next batch of five after the theory questions
                                    // are stored.
                                    i += 5;
                                    break;
                                }
                                else
                                {
                                    // Fifth null theory response: this batch is skipped, as in the
                                    // objective path.
                                    if (counter == 5)
                                    {
                                        //we tried it 5 times , we need to abort and then go to the next one.
                                        i = i + 5;
                                        break;
                                    }
                                    else
                                    {
                                        // Another attempt with the same ids and a new timeout.
                                        counter++;
                                        continue;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // Normal exit, reached once i has passed the end of idsToDownload.
                    break;
                }
            }
        }
    }
}
