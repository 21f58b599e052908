/*
 * Brings the local examination and moderated-exam stores up to date with the server. Each method
 * first asks the server for a list of exams and compares it with local rows to collect the ids
 * that are missing or stale. It then requests the full records for those ids in small batches,
 * retrying a failed request up to five times. Finally it writes each returned record to the
 * matching local store.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace UIApplicationLayer.Processors;

/// <summary>
/// Synchronization infra between a client and a server
/// </summary>
public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    /// <summary>
    /// Synchronize exams
    /// </summary>
    /// <returns>a task awaiter</returns>
    public async Task SynchroniseExamination()
    {
        // One 120-second timeout covers every request in this method, so all batches and retries
        // share the same time budget.
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
        ExamQueryModel examIds = new()
        {
            SessionId = _sessionVariables.SessionId,
            TermId = _sessionVariables.TermId,
            UserId = _sessionVariables.UserId
        };

        //Fetching online data
        List<EncryptExaminationModel>? exams = await _httpClient.HttpClientQuery<List<EncryptExaminationModel>>(examIds, "Examination", "TeacherExam/true", cancellationToken);
        // A null or empty server list ends the method without touching local data.
        if(exams != null && exams.Count > 0)
        {
            List<ExamId> nonSynchronisedExams = [];
            //fetching non-synchronised exams
            foreach (EncryptExaminationModel? id in exams)
            {
                ExaminationModel? local = await _examDb.SelectOne(p => p.Id == id.Id);
                // An exam counts as pending when no local row exists or when CompareDateTimeOffset
                // reports the stored and server LastModified values as different.
                if (local == null || !CompareDateTimeOffset(local.LastModified, id.LastModified)) {
                    nonSynchronisedExams.Add(id.Id);
                }
            }

            //Download non synchronised exams
            for (int skip = 0; skip < nonSynchronisedExams.Count; skip += 4)
            {
                int attempt = 1;
                List<ExamId> ids = nonSynchronisedExams.Skip(skip).Take(5).ToList();
                while (true)
                {
                    // The same query model is reused for each batch, so the session, term and user
                    // ids set above go with every request.
                    examIds.ExamIds = ids;
                    List<EncryptExaminationModel>? exs = await _httpClient.HttpClientQuery<List<EncryptExaminationModel>>(examIds, "Examination", "TeacherExam/false", cancellationToken);
                    // A null reply is retried up to five requests in total; after the fifth
                    // failure the batch is dropped and the loop moves on to the next one.
                    if (exs == null) {
                        if (attempt == 5) {
                            break;
                        }
                        ++attempt;
                        continue;
                    }

                    foreach (EncryptExaminationModel? exam in exs)
                    {
                        await _encryptExamDb.Update(exam);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Synchronize moderated exams
    /// </summary>
    /// <returns>a task</returns>
    public async Task SynchroniseLocalModerationExam()
    {
        // Only users holding the subject-teacher role synchronise moderated exams.
        if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.SUBJECTTEACHER))
        {
            CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
            //Get Server data
            List<ModerateExamModel>? exams = await _httpClient.HttpClientQuery<List<ModerateExamModel>>(new List<ExamId>(0), "Moderation", "TeacherModerationExam/true", cancellationToken);
            if (exams != null)
            {
                //Fetching local data
                List<ModerateExamModel> localExams = await _moderatorExamDb.Include(p=>p.SessionId == _sessionVariables.SessionId && p.TermId == _sessionVariables.TermId, [p => p.LastModified, p => p.Id], 0, 5000, null, false);

                //Get non synchronised data
                List<ExamId> nonSynchronisedIds = exams.Select((moderateExamModel)=>new { localMod = localExams.FirstOrDefault(p=>p.Id == moderateExamModel.Id), serverMod = moderateExamModel }).Where((d)=>d.localMod == null || d.localMod.LastModified < d.serverMod.LastModified).Select(d => d.serverMod.Id).ToList();


                //Fetching non synchronised data
                for (int skip = 0; skip < nonSynchronisedIds.Count; skip += 4)
                {
                    List<ExamId> ids = nonSynchronisedIds.Skip(skip).Take(5).ToList();
                    if(ids.Count <= 0) {
                        continue;
                    }
                    List<ModerateExamModel>? nonSync = null;
                    // The loop stops at the first non-null reply or after five attempts.
                    for (int attempt = 1; nonSync == null && attempt <= 5; attempt++)
                    {
                        nonSync = await _httpClient.HttpClientQuery<List<ModerateExamModel>>(ids, "Moderation", "TeacherModerationExam/false", cancellationToken);
                    }
                    // A batch that failed all five attempts is skipped, and later batches still
                    // run.
                    if(nonSync == null)
                    {
                        continue;
                    }

                    //Update local data
                    foreach (ModerateExamModel? exam in nonSync)
                    {
                        await _moderatorExamDb.Update(exam);
                    }
                }
            }
        }
    }
}
