/*
 * Authorized page at /Examination/Dashboard that shows a title and the exam dashboard in
 * non-moderator mode. When the component initialises, it starts a moderation-exam sync in the
 * background.
 */
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Components.AAAComponent;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AsyncAwaitBestPractices;

namespace Galrotro.UILibrary.Components.Pages.Examination;

[Authorize]
[Route("/Examination/Dashboard")]
public class Dashboard : ComponentBase
{
    /// <summary>
    /// Render tree built by hand; sequence numbers must stay fixed per source position so Blazor's
    /// diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(2, "Examination Dashboard");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n\r\n");
        builder.OpenComponent<ExamDashboardComponent>(4);
        // Shared dashboard component, shown here in its non-moderator mode.
        builder.AddComponentParameter(5, "IsModerator", false);
        builder.AddComponentParameter(6, "IsVisible", true);
        builder.CloseComponent();
    }

#pragma warning disable BL0007 // Component parameters should be auto properties
    [Inject]
    private UIApplicationLayer.Processors.IClientServerSynchronization Sync { get; set; }

#pragma warning restore BL0007 // Component parameters should be auto properties
#pragma warning disable BL0007 // Component parameters should be auto properties
    [Inject]
    private UserLocalData SessionVariables { get; set; }

#pragma warning restore BL0007 // Component parameters should be auto properties
    /// <summary>
    /// The sync task is not awaited, so first render isn't delayed; SafeFireAndForget observes it
    /// so faults don't surface as unobserved task exceptions.
    /// </summary>
    protected override void OnInitialized()
        => Sync.SynchroniseLocalModerationExam().SafeFireAndForget();
}
