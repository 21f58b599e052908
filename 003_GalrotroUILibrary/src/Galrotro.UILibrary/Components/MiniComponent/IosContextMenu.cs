/*
 * Renders a horizontal-ellipsis icon that, when clicked, raises ActionClicked with this menu's Id
 * and the mouse event, so the parent learns which item was tapped and where.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.MiniComponent;

[Authorize]
public class IosContextMenu : ComponentBase
{
    [Parameter]
    public Guid Id { get; set; }
    
    [Parameter]
    public EventCallback<IosContextMenuModel> ActionClicked { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenIcon>(0);
        // The lambda reads Id when the click happens, so it reports the current parameter value
        // rather than the value at first render.
        __builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => ActionClickedEvent(Id, args)));
        __builder.AddComponentParameter(2, "Icon", "more_horiz");
        __builder.CloseComponent();
    }

    /// <summary>
    /// The parent's handler is awaited through the callback; with no handler bound, InvokeAsync
    /// completes without doing anything.
    /// </summary>
    private async Task ActionClickedEvent(Guid id, MouseEventArgs args)
    {
        await ActionClicked.InvokeAsync(new IosContextMenuModel
        {
            Id = id,
            MouseEvent = args
        });
    }
}
