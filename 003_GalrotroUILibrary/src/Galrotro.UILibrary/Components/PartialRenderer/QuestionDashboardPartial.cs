/*
 * Counts this term's objective questions (IsObj true) or theory questions (IsObj false) for
 * ClassId and SubjectId whose HasDependent is false. It renders only that number. The count is
 * taken again whenever parameters are set, so a new class, subject or IsObj refreshes it.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.PartialRenderer;

/// <summary>The number of this term's objective (IsObj) or theory questions of a class and subject in the local database; passages are not counted.</summary>
public class QuestionDashboardPartial : ComponentBase
{
    [Inject] private ILocalDataAccess<QuestionModel> QuestionDb { get; set; } = null!;
    [Inject] private ILocalDataAccess<TheoryQuestionModel> TheoryQuestionDb { get; set; } = null!;
    [Inject] private UserLocalData SessionVariables { get; set; } = null!;

    [Parameter] public ClassId ClassId { get; set; }
    [Parameter] public SubjectId SubjectId { get; set; }
    [Parameter] public bool IsObj { get; set; }

    private long _count;

    protected override async Task OnParametersSetAsync()
    {
        // The term is read on each parameter set, so a changed session term shows on the next
        // render with new parameters.
        var termId = SessionVariables.TermId;
        _count = IsObj
            ? await QuestionDb.SearchCount(p => p.ClassId == ClassId && p.SubjectId == SubjectId && p.TermId == termId && !p.HasDependent)
            : await TheoryQuestionDb.SearchCount(p => p.ClassId == ClassId && p.SubjectId == SubjectId && p.TermId == termId && !p.HasDependent);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, _count);
}
