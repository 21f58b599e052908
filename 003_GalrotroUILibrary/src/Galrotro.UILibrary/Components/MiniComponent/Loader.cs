/*
 * Shows a full-page busy overlay while the last ShowLoaderModel message received says to show it,
 * and renders nothing otherwise.
 */
using CommonLibrary.Models;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galrotro.UILibrary.Components.MiniComponent;

/// <summary>
/// A busy overlay over the page while a job runs (Functions.ShowLoader sends ShowLoaderModel).
/// </summary>
[Authorize]
public class Loader : ComponentBase
{
    private bool _showLoader;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_showLoader)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loader-overlay");
        builder.OpenComponent<Radzen.Blazor.RadzenProgressBarCircular>(2);
        builder.AddComponentParameter(3, "ShowValue", false);
        builder.AddComponentParameter(4, "Mode", Radzen.ProgressBarMode.Indeterminate);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The guard stops a second initialisation from registering again, which the messenger
        // refuses. The handler redraws through InvokeAsync because the message can arrive outside
        // the render context.
        if (!WeakReferenceMessenger.Default.IsRegistered<ShowLoaderModel>(this))
        {
            WeakReferenceMessenger.Default.Register<ShowLoaderModel>(this, (_, m) =>
            {
                _showLoader = m.ShowLoader;
                InvokeAsync(StateHasChanged);
            });
        }
    }
}
