/*
 * Wraps a grid cell's content in a div that blocks the browser's own context menu. On a right
 * click it builds DataGridCellMouseEventArgs carrying the click's coordinates, button, type and
 * the row's Data, then raises ExecuteMouseEvent for the page's menu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;

namespace Galrotro.UILibrary.Components;

/// <summary>A data-grid cell's content that hands a right click on to the page's row context menu with the row's data.</summary>
public class LocalDataGridCellContent<TItem> : ComponentBase
{
    [Parameter] public TItem Data { get; set; } = default!;
    [Parameter] public EventCallback<DataGridCellMouseEventArgs<TItem>> ExecuteMouseEvent { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnContextMenu));
        // Without this, the browser's native menu would open on top of the page's menu.
        builder.AddEventPreventDefaultAttribute(2, "oncontextmenu", true);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    private Task OnContextMenu(MouseEventArgs e)
    {
        var args = new DataGridCellMouseEventArgs<TItem>
        {
            ClientX = e.ClientX, ClientY = e.ClientY, ScreenX = e.ScreenX, ScreenY = e.ScreenY, Button = e.Button, Type = e.Type
        };
        // Data is set by reflection rather than in the initializer. If the property were renamed,
        // GetProperty would return null and the ! would let this line throw.
        typeof(DataGridCellMouseEventArgs<TItem>).GetProperty(nameof(args.Data))!.SetValue(args, Data);
        return ExecuteMouseEvent.InvokeAsync(args);
    }
}
