/*
 * Renders only ExamDashboardComponent for authorised users at /Examination/ViewExam, with fixed
 * parameters that give a visible, non-moderator view showing examinations.
 */
using Galrotro.UILibrary.Components.AAAComponent;
using BootstrapBlazor.Components;
using CommonLibrary.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galrotro.UILibrary.Components.Pages.Examination;

[Authorize]
[Route("/Examination/ViewExam")]
public class ViewExam : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ExamDashboardComponent>(0);
        builder.AddComponentParameter(1, "IsModerator", false);
        builder.AddComponentParameter(2, "IsVisible", true);
        builder.AddComponentParameter(3, "ShowExamination", true);
        builder.CloseComponent();
    }
}
