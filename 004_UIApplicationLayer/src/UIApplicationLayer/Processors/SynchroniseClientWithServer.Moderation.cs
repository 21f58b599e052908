/*
 * Keeps the local moderation data in step with the server for a user who holds a moderator role.
 * SynchroniseModerationExamination asks the server for the list of exams to moderate and compares
 * each one's LastModified with the local copy. It then fetches only the new or changed exams, five
 * ids at a time, processes each one and stores it. SynchroniseModerator stores every moderation
 * team record. For the signed-in user's own team, it first deletes local exams, with their
 * objective questions, whose class and subject the team no longer covers.
 */
#nullable disable

using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Processor;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;

namespace UIApplicationLayer.Processors
{

    public partial class SynchroniseClientWithServer : IClientServerSynchronization
    {

        /// <summary>
        /// Runs only for the Moderator role. The list query and every batch below share one
        /// 300-second token, so a slow sync stops at the next batch boundary once the token
        /// expires.
        /// </summary>
        public async Task SynchroniseModerationExamination()
        {
            if (_sessionVariables.Roles().Contains(Roles.Moderator))
            {
                CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(300)).Token;
                // The "true" route returns the list used only for its Id and LastModified values.
                // The full exams come from the "false" route below.
                var examinations = await _httpClient.HttpClientQuery<List<ModerateExamModel>>(new List<ModerateExamModel>(), "Moderation", "SyncModerationExam/true", cancellationToken);

                if (examinations != null)
                {
                    // Loads only the local copies whose ids appear in the server list, capped at
                    // 5000 rows.
                    List<ModerateExamModel> localExams = await _moderatorExamDb.Select(p => examinations.Select(q => q.Id).Any(q => q == p.Id), 0, 5000, null, false, nameof(SynchroniseModerationExamination));
                    List<ExamId> examId = [];
                    foreach (var exam in examinations)
                    {
                        var value = localExams.FirstOrDefault(p => p.Id == exam.Id);

                        // An exam is refetched when there is no local copy or when
                        // CompareDateTimeOffset returns false for the local and server
                        // LastModified.
                        if (value == null || !CompareDateTimeOffset(value.LastModified, exam.LastModified)) { examId.Add(exam.Id); };
                    }

                    // With 12 ids to fetch, the batches are ids 0–4, 5–9 and 10–11. The next pass
                    // finds an empty batch and leaves the loop.
                    int skip = 0;
                    const int take = 5;

                    if (examId.Count > 0)
                    {
                        while (true)
                        {
                            List<ExamId> examIdResult = [.. examId.Skip(skip).Take(take)];

                            if (!(examIdResult.Count > 0) || cancellationToken.IsCancellationRequested)
                                break;

                            var examResult = await _httpClient.HttpClientQuery<List<ModerateExamModel>>(examIdResult, "Moderation", $"SyncModerationExam/false", cancellationToken);

                            if (examResult != null)
                            {
                                foreach (var exam in examResult)
                                {
                                    // Each exam goes through ProcessIndividualModerateExam before
                                    // it is written, with the same token as the batch.
                                    await ProcessIndividualModerateExam(exam, cancellationToken);

                                    _ = await _moderatorExamDb.Update(exam);
                                }
                            }

                            // The offset moves on even when examResult is null, so a failed batch
                            // is not retried in this run.
                            skip += take;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for AcademicModerator or Moderator, with its own 120-second token.
        /// </summary>
        public async Task SynchroniseModerator()
        {
            if (_sessionVariables.Roles().Any(p => p == Roles.AcademicModerator || p == Roles.Moderator))
            {
                CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                var moderators = await _httpClient.HttpClientQueryGet<List<ModerationTeamModel>>("", "Moderation", "Moderators", cancellationToken);

                if (moderators != null && moderators.Count > 0)
                {
                    foreach (var mod in moderators)
                    {
                        // Only the team record of the signed-in user prunes local exams. Other
                        // teams are just stored.
                        if (mod.UserId == _sessionVariables.UserId)
                        {
                            var exams = await _moderatorExamDb.Select(p => p.LicenseId == _sessionVariables.LicenseId, 0, 5000, null, false);

                            foreach (var exam in exams)
                            {
                                // An exam is kept while any one access entry matches both its
                                // ClassId and its SubjectId. Matching only one of them is not
                                // enough.
                                if (!mod.Access.Exists(a => a.ClassId == exam.ClassId && a.SubjectId == exam.SubjectId))
                                {
                                    // The question rows are removed first, picked by the exam's
                                    // ObjectiveQuestions ids, and then the exam itself is removed.
                                    await _moderatorQnsDb.Delete(p => exam.ObjectiveQuestions.Select(a => a.QuestionId).Any(q => q == p.QuestionId));

                                    await _moderatorExamDb.Delete(a => a.Id == exam.Id);
                                }

                            }
                        }

                        // Every team record returned is stored, whether or not it belongs to the
                        // signed-in user.
                        _ = await _moderatorDb.Update(mod);
                    }
                }
            }
        }
    }
}
