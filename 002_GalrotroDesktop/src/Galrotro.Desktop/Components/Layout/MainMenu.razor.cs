/*
 * Renders the side menu: a stylesheet link whose address comes from _href, then a centred stack
 * holding the SideBarMenu and a version label fixed to the bottom of the screen. OnInitialized
 * runs before the first render and fills the shared UserLocalData with the assembly version when
 * it is blank, so the label always reads a value prepared beforehand. The current theme is also
 * copied out of the same session data.
 */
using CommonLibrary.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using System.Reflection;
using CommonLibrary.Processor;
using Galrotro.Desktop.Processors;
using Galrotro.UILibrary.Components.Menu;

namespace Galrotro.Desktop.Components.Layout;

[Authorize]
public class MainMenu : ComponentBase
{
    private string _path = string.Empty;
    /// <summary>
    /// Starts on the material base stylesheet, and the link element at the top of the tree reads
    /// this value on every render.
    /// </summary>
    private string _href = "_content/Radzen.Blazor/css/material-base.css";
    [Inject] private ThemeService? ThemeService { get; set; }
    [Inject] private UserLocalData? SessionVariables { get; set; }
    
    private string? _selectedTheme;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The link comes first in the tree so the stylesheet is in the page before the stack and
        // menu it styles.
        builder.OpenElement(0, "link");
        builder.AddAttribute(1, "href", _href);
        builder.AddAttribute(2, "rel", "stylesheet");
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<RadzenStack>(4);
        builder.AddComponentParameter(5, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(6, "class", "sidebar");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<SideBarMenu>(8);
            stack.CloseComponent();
            stack.AddMarkupContent(9, "\r\n\r\n    ");
            stack.OpenElement(10, "div");
            stack.AddAttribute(11, "class", "rz-align-center mt-1");
            stack.AddAttribute(12, "style", "position: fixed; bottom: 0; font-size: 12px; width: 95%;");
            stack.OpenElement(13, "div");
            stack.AddAttribute(14, "class", "mt-2 rz-text-align-center");
            stack.AddMarkupContent(15, "\r\n            Version: ");
            // Shows the version OnInitialized stored; the ! assumes the injected session data is
            // present.
            stack.AddContent(16, SessionVariables!.ApplicationVersion);
            stack.CloseElement();
            stack.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        _selectedTheme = SessionVariables!.CurrentTheme;

        if (string.IsNullOrWhiteSpace(SessionVariables.ApplicationVersion))
        {
            SessionVariables.ApplicationVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}";
        }
            
    }

    private void ThemeChanged(string value)
    {
        ThemeService!.SetTheme(value, true);
        _href = "_content/Radzen.Blazor/css/" + ThemeService.Theme + "-base.css";
        SessionVariables!.CurrentTheme = value;
        _selectedTheme = value;
            
        //update the current settings
        var data = SecureCredentials.GetData();

        if (data is not null)
        {
            data = data with { CurrentTheme = value };
            SecureCredentials.EncryptData(data);
        }
    }
}
