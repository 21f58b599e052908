// Stand-in for the TinyMCE.Blazor package (not served here): its Editor component with the parameters the
// pages set, handing the editing on to Radzen's RadzenHtmlEditor. ScriptSrc and JsConfSrc (the self-hosted
// TinyMCE script and the global configuration object) are accepted and not needed by Radzen's editor.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace TinyMCE.Blazor;

public class Editor : ComponentBase
{
    [Parameter] public string? ScriptSrc { get; set; }
    [Parameter] public string? JsConfSrc { get; set; }
    [Parameter] public string? ClassName { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenHtmlEditor>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
        builder.AddComponentParameter(3, "Input", EventCallback.Factory.Create<string>(this, OnValueChanged));
        builder.AddAttribute(4, "class", ClassName);
        builder.AddAttribute(5, "style", "min-height: 200px;");
        builder.CloseComponent();
    }

    private Task OnValueChanged(string value)
    {
        Value = value;
        return ValueChanged.InvokeAsync(value);
    }
}
