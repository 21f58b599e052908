/*
 * Renders the sidebar: a stylesheet link whose href follows the chosen theme, then a stack holding
 * the side bar menu and a footer that shows the application version from the injected user data.
 * On initialization it reads the current theme from that shared user data. If the version there is
 * blank, it also fills it from the executing assembly. ThemeChanged applies a theme through the
 * theme service and points the link at that theme's base CSS. It also records the choice in the
 * user data and in the JSON model kept in secure storage.
 */
using CommonLibrary.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.Storage;
using Radzen.Blazor;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using UIApplicationLayer.Interfaces;
using Radzen;
using CommonLibrary.Processor;

namespace Galrotro.AllPlatform.Components.Layout
{
    [Authorize]
    public class MainMenu : ComponentBase
	{
        private string _path = string.Empty;
        /// <summary>
        /// Starts on the material base stylesheet. ThemeChanged replaces it, and every render emits
        /// the current value as the link href.
        /// </summary>
        private string _href = "_content/Radzen.Blazor/css/material-base.css";
        private string? _selectedTheme;
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Each builder call carries a constant sequence number that Blazor uses to match
            // frames between renders, so the numbers must stay fixed.
            __builder.OpenElement(0, "link");
            __builder.AddAttribute(1, "href", _href);
            __builder.AddAttribute(2, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenComponent<RadzenStack>(4);
            __builder.AddComponentParameter(5, "AlignItems", Radzen.AlignItems.Center);
            __builder.AddComponentParameter(6, "class", "sidebar");
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<UILibrary.Components.Menu.SideBarMenu>(8);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(9, "\r\n\r\n    ");
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "rz-align-center mt-1");
                __builder2.AddAttribute(12, "style", "position: absolute; bottom: 0; font-size: 12px; width: 95%;");
                __builder2.OpenElement(13, "div");
                __builder2.AddAttribute(14, "class", "mt-2 rz-text-align-center");
                __builder2.AddMarkupContent(15, "\r\n            Version: ");
                __builder2.AddContent(16, SessionVariables.ApplicationVersion);
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
        protected override void OnInitialized()
        {
            _selectedTheme = SessionVariables.CurrentTheme;
            // The version is filled only when blank, so a value already held in the shared user
            // data is kept across menu instances.
            if(string.IsNullOrWhiteSpace(SessionVariables.ApplicationVersion))
                SessionVariables.ApplicationVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        [Inject]
        private ThemeService ThemeService { get; set; } = null!;

        private async Task ThemeChanged(string value)
        {
            ThemeService.SetTheme(value, true);
            // The path is built from the theme service's Theme rather than from value. For
            // example, a Theme of "material" gives _content/Radzen.Blazor/css/material-base.css.
            _href = "_content/Radzen.Blazor/css/" + ThemeService.Theme + "-base.css";
            SessionVariables.CurrentTheme = value;
            _selectedTheme = value;
            // Without a stored model there is nothing to update, so the change stays in memory and
            // the user data only.
            var fancy = await SecureStorage.Default.GetAsync("kLLaoviMJtYUFH4A1FPc7X");
            if (string.IsNullOrWhiteSpace(fancy))
                return;
            // Make a copy of the object
            
            var secureStorageModel = JsonSerializer.Deserialize<SecureStorageModel>(fancy);
            if(secureStorageModel is null) return;
            // The with expression yields a new record with only CurrentTheme changed, while the
            // other properties are taken from the deserialized model.
            secureStorageModel = secureStorageModel with { CurrentTheme = value };
            // Serialize and save the copy of the object
            await SecureStorage.Default.SetAsync("kLLaoviMJtYUFH4A1FPc7X", JsonSerializer.Serialize(secureStorageModel));
        }
        [Inject]
        private UserLocalData SessionVariables { get; set; } = null!;
    }
}
