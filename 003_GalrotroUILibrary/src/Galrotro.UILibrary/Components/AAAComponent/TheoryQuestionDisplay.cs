/*
 * Gives QuestionDisplayBase the theory questions. It loads those of a class and subject, oldest
 * entry first, as QuestionRow values with an empty list and empty string in their last two fields.
 * It reads and changes a moderated exam's TheoryQuestions list, matching entries by question id.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.AAAComponent;

/// <summary>The theory questions of a class and subject (see QuestionDisplayBase).</summary>
public class TheoryQuestionDisplay : QuestionDisplayBase
{
    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;

    protected override QuestionType Type => QuestionType.Theory;

    protected override async Task<List<QuestionRow>> LoadQuestions(ClassId classId, SubjectId subjectId) =>
        (await TheoryQuestionDb.Select(p => p.ClassId == classId && p.SubjectId == subjectId)).OrderBy(p => p.DateEntered)
        .Select(p => new QuestionRow(p.Id, p.Question, p.HasDependent, p.DependentQuestionId, [], string.Empty)).ToList();

    protected override bool IsInExam(ModerateExamModel exam, QuestionRow row) => exam.TheoryQuestions.Any(p => p.QuestionId == row.Id);

    protected override void ToggleInExam(ModerateExamModel exam, QuestionRow row, bool selected)
    {
        // Removing first means selecting twice never adds a duplicate entry. Clearing the
        // selection removes every entry with that id.
        exam.TheoryQuestions.RemoveAll(p => p.QuestionId == row.Id);
        if (selected)
            exam.TheoryQuestions.Add(new TheoryQuestionModerationModel { QuestionId = row.Id, HasDependent = row.HasDependent });
    }
}
