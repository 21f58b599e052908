/*
 * Listens for SynchronizationModel messages and draws a progress bar with a caption for the latest
 * one. It hides itself when a message marks the synchronisation as ended.
 */
using CommonLibrary.Models;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;

namespace Galrotro.UILibrary.Components.MiniComponent;

/// <summary>
/// Shows the progress of a synchronisation (SynchronizationModel): what is being synchronised, how far, and any error.
/// </summary>
[Authorize]
public class NofiticationAlertComponent : ComponentBase
{
    private SynchronizationModel? _sync;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_sync is null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sync-progress");
        builder.OpenComponent<Radzen.Blazor.RadzenProgressBar>(2);
        builder.AddComponentParameter(3, "Value", _sync.SyncPercent);
        // An Error status turns the bar to the danger style. The caption becomes "SyncText: Error"
        // only when an error text is present, and is the sync text alone otherwise.
        builder.AddComponentParameter(4, "ProgressBarStyle", _sync.Status == SynchronizationModel.StatusEnum.Error ? ProgressBarStyle.Danger : ProgressBarStyle.Primary);
        builder.CloseComponent();
        builder.OpenElement(5, "small");
        builder.AddContent(6, string.IsNullOrWhiteSpace(_sync.Error) ? _sync.SyncText : $"{_sync.SyncText}: {_sync.Error}");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        if (!WeakReferenceMessenger.Default.IsRegistered<SynchronizationModel>(this))
        {
            // Each message replaces the shown state, and a message with SyncEnded clears it so
            // that nothing renders. The redraw goes through InvokeAsync because the message may
            // arrive from another thread.
            WeakReferenceMessenger.Default.Register<SynchronizationModel>(this, (_, m) =>
            {
                _sync = m.SyncEnded ? null : m;
                InvokeAsync(StateHasChanged);
            });
        }
    }
}
