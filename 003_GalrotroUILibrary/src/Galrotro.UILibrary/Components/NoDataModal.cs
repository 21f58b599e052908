/*
 * Renders nothing while DialogVisibility is false. Otherwise it draws a centred modal over a
 * dimmed backdrop with Message and an Okay button. Okay hides the modal itself, reports the change
 * through DialogVisibilityChanged so a two-way binding on the parent stays in step, and only then
 * runs OkayButtonFunction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;

namespace Galrotro.UILibrary.Components;

/// <summary>A modal that says there is nothing to show; its Okay button closes it and runs the page's OkayButtonFunction.</summary>
public class NoDataModal : ComponentBase
{
    [Parameter] public string Message { get; set; } = string.Empty;
    [Parameter] public bool DialogVisibility { get; set; }
    [Parameter] public EventCallback<bool> DialogVisibilityChanged { get; set; }
    [Parameter] public EventCallback OkayButtonFunction { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened leaves no markup at all, so a hidden modal costs
        // nothing in the page.
        if (!DialogVisibility)
            return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal d-block");
        builder.AddAttribute(2, "style", "background: rgba(0,0,0,.4)");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content p-3 text-center");
        builder.OpenElement(8, "p");
        builder.AddContent(9, Message);
        builder.CloseElement();
        builder.OpenComponent<RadzenButton>(10);
        builder.AddComponentParameter(11, "Text", "Okay");
        builder.AddComponentParameter(12, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Okay));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task Okay()
    {
        // The local flag is cleared first so the next render hides the modal even if the parent
        // does not bind DialogVisibilityChanged.
        DialogVisibility = false;
        await DialogVisibilityChanged.InvokeAsync(false);
        // This runs after the parent has been told the modal is closed, so the function sees the
        // closed state.
        await OkayButtonFunction.InvokeAsync();
    }
}
