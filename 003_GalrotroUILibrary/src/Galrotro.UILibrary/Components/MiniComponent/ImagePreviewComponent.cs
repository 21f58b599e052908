/*
 * Displays the image at Filename with a fixed "Receipt Preview" alternate text; Filename goes to
 * the RadzenImage Path unchanged, so it must already be a usable path or URL.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Galrotro.UILibrary.Components.MiniComponent;

[Authorize]
public class ImagePreviewComponent : ComponentBase
{
    [Parameter]
    public string Filename { get;set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Radzen.Blazor.RadzenImage>(0);
        __builder.AddComponentParameter(1, "Path", Filename);
        __builder.AddComponentParameter(2, "AlternateText", "Receipt Preview");
        __builder.CloseComponent();
    }
}
