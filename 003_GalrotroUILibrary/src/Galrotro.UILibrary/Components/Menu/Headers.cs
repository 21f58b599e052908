/*
 * Renders a fixed-top header with a school icon, the SchoolName parameter and a title held in
 * _title. The title changes only through PageTitleModel messages on the default
 * WeakReferenceMessenger, which the component subscribes to when it initialises. Each message
 * stores the new title and schedules a re-render.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using UIApplicationLayer.Models;

namespace Galrotro.UILibrary.Components.Menu;

/// <summary>
/// The bar above the menu and the page: the school's name and the title that the start-up sends (PageTitleModel).
/// </summary>
[Authorize]
public class Headers : ComponentBase
{
    [Parameter] public string SchoolName { get; set; } = string.Empty;

    private string _title = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "id", "header");
        builder.AddAttribute(2, "class", "header fixed-top d-flex align-items-center");
        builder.OpenComponent<Radzen.Blazor.RadzenIcon>(3);
        builder.AddComponentParameter(4, "Icon", "school");
        builder.CloseComponent();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "school-name");
        builder.AddContent(7, SchoolName);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "page-title");
        builder.AddContent(10, _title);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // WeakReferenceMessenger throws if the same recipient registers twice for one message
        // type, so the check keeps a repeated OnInitialized from failing.
        if (!WeakReferenceMessenger.Default.IsRegistered<PageTitleModel>(this))
        {
            WeakReferenceMessenger.Default.Register<PageTitleModel>(this, (_, m) =>
            {
                _title = m.Title;
                // The message may arrive off the renderer's context, so the re-render goes through
                // InvokeAsync.
                InvokeAsync(StateHasChanged);
            });
        }
    }
}
