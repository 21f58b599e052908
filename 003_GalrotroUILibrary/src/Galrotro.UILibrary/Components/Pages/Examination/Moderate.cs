/*
 * Maps /Examination/Moderate to an ExamDashboardComponent shown in moderator mode. The page keeps
 * no state and passes just these two fixed parameters.
 */
using Galrotro.UILibrary.Components.AAAComponent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galrotro.UILibrary.Components.Pages.Examination;

/// <summary>The moderator's examination dashboard (ExamDashboardComponent navigates here), in the pattern of ViewExam.</summary>
[Authorize]
[Route("/Examination/Moderate")]
public class Moderate : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ExamDashboardComponent>(0);
        builder.AddComponentParameter(1, "IsModerator", true);
        builder.AddComponentParameter(2, "IsVisible", true);
        builder.CloseComponent();
    }
}
