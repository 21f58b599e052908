/*
 * Marks locally stored questions as synchronised once the server reports on them.
 * SynchroniseQuestion walks the ids in windows of up to five and loads the matching local records
 * from the objective or theory store, chosen by isObjective. It posts them to the
 * Question/Synchronise endpoint, asking the server to check for ones not uploaded. Each question
 * the server returns is updated locally with IsSynchronize set and the server's LastModified.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace UIApplicationLayer.Processors
{
    public partial class SynchroniseClientWithServer : IClientServerSynchronization
    {
        public async Task SynchroniseQuestion(List<QuestionId> questionIds, bool isObjective, CancellationToken ctl = default)
        {
            if(questionIds.Count > 0)
            {
                // i is the Skip offset into questionIds, and the outer loop ends only when Skip(i)
                // yields nothing, so every path through an iteration must advance i or the same
                // window repeats forever.
                int i = 0;
                if(isObjective)
                {
                    while (true)
                    {
                        try
                        {
                            // e counts attempts for this window: after the fifth null response the
                            // window is abandoned, so at most five requests are sent per window.
                            int e = 1;
                            var items = questionIds.Skip(i).Take(5).ToList();
                            // An empty window means the ids are exhausted, which is the normal way
                            // out of the outer loop.
                            if(items.Count <= 0)
                            {
                                break;
                            }
                            //checking for local updates that's not present on server
                            List<QuestionModel> items2 = await _questionDb.Select(p => items.Any(questionId => questionId == p.Id), 0, 5000, null, false);
                            QuestionQueryModel questionQuery = new QuestionQueryModel
                            {
                                ObjectiveQns = items2,
                                QType = QuestionQueryModel.QueryType.SeverCheckForNotUploaded
                            };

                            while (true)
                            {
                                List<QuestionModel>? datas = await _httpClient.HttpClientQuery<List<QuestionModel>>(questionQuery, "Question", "Synchronise", ctl);
                                if (datas == null)
                                {
                                    if (e == 5)
                                    {
                                        i += 4;
                                        break;
                                    }
                                    e += 1;
                                    continue;
                                }
                                // Only ids the server returns are touched; a returned id with no
                                // local record is ignored.
                                foreach (var question in datas)
                                {
                                    var d = await _questionDb.SelectOne(p => p.Id == question.Id);
                                    if (d != null)
                                    {
                                        // The with expression keeps every other local field and
                                        // takes LastModified from the server's copy.
                                        await _questionDb.Update(d with { IsSynchronize = true, LastModified = question.LastModified });
                                    }

                                }
                                i += 4;
                                break;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so it stops the whole run instead of
                            // reaching the general handler, which would just move on to the next
                            // window.
                            throw;
                        }
                        catch (Exception)
                        {
                            // Any other failure skips the window, so one bad window doesn't stop
                            // the remaining ids.
                            i += 4;
                        }
                    }
                }
                else
                {
                    //checking for local updates that's not present on server
                    while (true)
                    {
                        // This branch mirrors the objective one but has no try/catch, so an
                        // exception from the store or the HTTP call ends the whole method.
                        int e = 1;
                        var items = questionIds.Skip(i).Take(5).ToList();
                        if (items.Count <= 0)
                        {
                            break;
                        }
                        List<TheoryQuestionModel> items2 = await _theoryQuestionDb.Select(p => items.Any(questionId => questionId == p.Id), 0, 5000, null, false);
                        QuestionQueryModel questionQuery = new QuestionQueryModel
                        {
                            TheoryQns = items2,
                            QType = QuestionQueryModel.QueryType.SeverCheckForNotUploadedTheory
                        };

                        while(true)
                        {
                            // Same retry rule as the objective branch: up to five attempts while
                            // the response is null, then the window is skipped.
                            List<TheoryQuestionModel>? theoryQuestionModels = await _httpClient.HttpClientQuery<List<TheoryQuestionModel>>(questionQuery, "Question", "Synchronise", ctl);
                            if (theoryQuestionModels == null)
                            {
                                if (e == 5)
                                {
                                    i += 4;
                                    break;
                                }
                                e += 1;
                                continue;
                            }
                            foreach (var question in theoryQuestionModels)
                            {
                                var d = await _theoryQuestionDb.SelectOne(p => p.Id == question.Id);
                                if (d != null)
                                {
                                    await _theoryQuestionDb.Update(d with { IsSynchronize = true, LastModified = question.LastModified });
                                }

                            }
                            i += 4;
                            break;
                        }
                    }
                }
            }
        }
    }
}
