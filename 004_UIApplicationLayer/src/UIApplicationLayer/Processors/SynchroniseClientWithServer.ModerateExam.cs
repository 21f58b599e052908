/*
 * Synchronises a moderation exam's questions with the server: it checks that the session user's
 * moderator record grants access to the exam's class and subject, then requests the objective and
 * theory question details by id. Each non-empty reply is passed to SynchroniseQuestions, along
 * with the exam id and a flag telling the two sets apart.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;

namespace UIApplicationLayer.Processors
{

    public partial class SynchroniseClientWithServer : IClientServerSynchronization
    {
        public async Task ProcessIndividualModerateExam(ModerateExamModel exam, CancellationToken ctl)
        {
            //Get the userId access record
            var team = (await _moderatorDb.SelectOne(p => p.UserId == _sessionVariables.UserId));
            // Without a moderator record, or without an access entry matching both ClassId and
            // SubjectId, the method returns without any server request.
            if (team != null && team.Access.Exists(p => p.ClassId == exam.ClassId && p.SubjectId == exam.SubjectId))
            {
                //Processing Individual objective questions
                var QueryOb = await _httpClient.HttpClientQuery<List<CommonQuestionModel>>(
                    new QuestionQueryModel()
                    {
                        QnsIds = exam.ObjectiveQuestions.Select(p => p.QuestionId).ToList(),
                        QType = QuestionQueryModel.QueryType.infoForModerationObjective
                    }, "Question", "Synchronise", ctl
                );
                // A null or empty reply skips synchronisation, so local objective questions are
                // left unchanged.
                if (QueryOb!=null && QueryOb.Count > 0)
                {
                    // True marks these as objective questions.
                    await SynchroniseQuestions(exam.Id, QueryOb, true);
                }

                //Processing theory questions
                var QueryTh = await _httpClient.HttpClientQuery<List<CommonQuestionModel>>(
                    new QuestionQueryModel()
                    {
                        QnsIds = exam.TheoryQuestions.Select(p => p.QuestionId).ToList(),
                        QType = QuestionQueryModel.QueryType.infoForModerationTheory
                    }, "Question", "Synchronise", ctl
                );
                if(QueryTh!=null && QueryTh.Count > 0)
                {
                    // False marks these as theory questions; this runs only after the objective
                    // pass has finished.
                    await SynchroniseQuestions(exam.Id, QueryTh, false);
                }
            }
        }
    }

}
