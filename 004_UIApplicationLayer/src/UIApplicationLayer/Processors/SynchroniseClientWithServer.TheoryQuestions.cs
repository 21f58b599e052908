/*
 * Brings local theory questions in step with the server. It deletes rows lacking a class, subject
 * or term, then pushes up to 5000 unsynchronised questions for the current license. Next it
 * fetches the term's question ids with their last-modified stamps, and downloads in batches of
 * five those missing locally or whose stamps differ.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace UIApplicationLayer.Processors
{
    public partial class SynchroniseClientWithServer : IClientServerSynchronization
    {
        public async Task<bool> SynchroniseTheoryQuestion()
        {
            // One token covers every server call, so the whole run, all batches included, must
            // finish within 300 seconds.
            var token = new CancellationTokenSource(TimeSpan.FromSeconds(300)).Token;
            _ = await _theoryQuestionDb.Delete(p => p.ClassId == ClassId.Empty || p.SubjectId == SubjectId.Empty || p.TermId == TermId.Empty, "SynchroniseTheoryQuestion");

            // Only Id and LastModified are loaded, which is enough to list uploads and compare
            // stamps.
            var includes = Functions.GetIncludes<TheoryQuestionModel>([p => p.Id, p => p.LastModified ]);
            var uploads = (await _theoryQuestionDb.Include(p => p.LicenseId == _sessionVariables.LicenseId && p.IsSynchronize == false, includes, 0, 5000,
                null, false, "SynchroniseTheoryQuestion")).Select(p => p.Id).ToList();
            if (uploads.Count > 0)
                await SynchroniseQuestion(uploads, false, token);

            var data = await _httpClient.HttpClientQuery<List<TheoryQuestionModel>>(new QuestionQueryModel { TermId = _sessionVariables.TermId, 
                SessionId = _sessionVariables.SessionId, UserId = _sessionVariables.UserId,
                QType = QuestionQueryModel.QueryType.TheoryIdsLastModified }, "Question", "Synchronise", token);
            // A null reply returns false even though any uploads have already been sent.
            if (data is null) return false;

            var toSearchIds = data.Select(p => p.Id).ToList();
            var localQns = await _theoryQuestionDb.Include(p => toSearchIds.Any(q => q == p.Id), includes, 0, 5000,
                null, false, "SynchroniseTheoryQuestion");

            // Example: the server lists A, B and C, and the local store holds A with an equal
            // stamp and B with a different one, so B and C are downloaded.
            var processFilter = data.Select(p => (q: p, qns: localQns.FirstOrDefault(d => d.Id == p.Id))).Where(d => d.qns == null || !CompareDateTimeOffset(d.q.LastModified, d.qns.LastModified));
            var downloads = processFilter.Select(d => d.q.Id).ToList();
            if (downloads.Count <= 0) return true;

            for (var i = 0; i < downloads.Count; i += 5)
            {
                List<QuestionId> batchFilter = [.. downloads.Skip(i).Take(5)];
                var rValues = await _httpClient.HttpClientQuery<List<TheoryQuestionModel>>(
                    new QuestionQueryModel { QnsIds = batchFilter, QType = QuestionQueryModel.QueryType.TheoryQuestions }, "Question", "Synchronise", token);
                // A failed batch is skipped, and the method still returns true.
                if (rValues is null) continue;

                foreach (var rValue in rValues) _ = await _theoryQuestionDb.Update(rValue, "SynchroniseTheoryQuestion");
            }

            return true;
        }
    }
}
