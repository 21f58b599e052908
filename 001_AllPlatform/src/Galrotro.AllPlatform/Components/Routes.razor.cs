/*
 * Builds the routing tree in code. A Router finds routable pages in this assembly and in the UI
 * library assembly. Each matched route renders through an AuthorizeRouteView that uses
 * SecureLayout by default. When authorization fails, it renders RedirectToLogin instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Galrotro.AllPlatform.Components.Layout;
using Galrotro.AllPlatform.Components.Pages;
using Galrotro.AllPlatform.Processors;
namespace Galrotro.AllPlatform.Components;

[Authorize]
public class Routes : ComponentBase
{
    [Inject] NavigationManager NavManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Found is invoked once per matched route. The outer lambda takes the RouteData and
        // returns the fragment that renders it.
        RenderFragment<RouteData> found = routeData => routeBuilder =>
        {
            RenderFragment<AuthenticationState> notAuthorized = _ => redirectBuilder =>
            {
                redirectBuilder.OpenComponent<RedirectToLogin>(8);
                redirectBuilder.CloseComponent();
            };

            // The sequence numbers are fixed literals so Blazor's diffing can match frames between
            // renders.
            routeBuilder.OpenComponent<AuthorizeRouteView>(4);
            routeBuilder.AddComponentParameter(5, nameof(AuthorizeRouteView.RouteData), routeData);
            routeBuilder.AddComponentParameter(6, nameof(AuthorizeRouteView.DefaultLayout), typeof(SecureLayout));
            routeBuilder.AddAttribute(7, nameof(AuthorizeRouteView.NotAuthorized), notAuthorized);
            routeBuilder.CloseComponent();
        };

        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
        // Without this assembly, pages defined beside Galrotro.UILibrary.Home would not be
        // routable.
        builder.AddComponentParameter(2, nameof(Router.AdditionalAssemblies), new[] { typeof(Galrotro.UILibrary.Home).Assembly });
        builder.AddAttribute(3, nameof(Router.Found), found);
        builder.CloseComponent();
    }
}
