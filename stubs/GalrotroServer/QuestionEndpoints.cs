// Part of the stand-in for the Galrotro server (see README): the question bank's summary. The questions themselves
// come and go through Question/Synchronise and Question/All (SyncEndpoints.cs).
using CommonLibrary.Models;

namespace GalrotroServer;

public static class QuestionEndpoints
{
    public static void MapQuestion(this WebApplication app)
    {
        // The number of the school's questions per class, subject and term: objective ones for True, theory ones for False.
        // Passages (HasDependent) are not questions of their own and are not counted.
        app.MapGet("/Question/QuestionSummary/{isObjective:bool}", (bool isObjective, HttpContext context, ServerStore store) =>
        {
            var school = context.Caller().LicenseId;
            var questions = isObjective
                ? store.Changed<QuestionModel>(school).Where(p => !p.HasDependent).Select(p => (p.ClassId, p.SubjectId, p.TermId))
                : store.Changed<TheoryQuestionModel>(school).Where(p => !p.HasDependent).Select(p => (p.ClassId, p.SubjectId, p.TermId));
            return questions.GroupBy(p => p).Select(g => new QuestionSummaryModel
            {
                ClassId = g.Key.ClassId, SubjectId = g.Key.SubjectId, TermId = g.Key.TermId, TotalQuestion = g.Count().ToString()
            }).ToList();
        });
    }
}
