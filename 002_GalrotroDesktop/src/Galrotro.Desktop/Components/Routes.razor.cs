/*
 * Routes navigation: the Router looks for routable components in this program's assembly and in
 * the assembly that holds Home. A matched route renders through AuthorizeRouteView with
 * SecureLayout as the default layout, and a user who fails the page's authorization gets
 * RedirectToLogin in its place.
 */
using Galrotro.UILibrary;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System.Reflection;
using Radzen;
using Galrotro.Desktop.Components.Layout;
using CommonLibrary.Processor;

namespace Galrotro.Desktop.Components;

[Authorize]
public class Routes : ComponentBase
{
    [Inject] private UserLocalData? SessionVariables { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
        // Pages from the assembly holding Home become routable only because it is listed here
        // beside the app assembly.
        builder.AddComponentParameter(2, "AdditionalAssemblies", new Assembly[] { typeof(Home).Assembly });
        builder.AddAttribute(3, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<AuthorizeRouteView>(4);
            found.AddComponentParameter(5, "RouteData", routeData);
            found.AddComponentParameter(6, "DefaultLayout", typeof(SecureLayout));
            // The authentication state handed to this fragment is ignored; every refusal renders
            // the same redirect component.
            found.AddAttribute(7, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
            {
                notAuthorized.OpenComponent<RedirectToLogin>(8);
                notAuthorized.CloseComponent();
            }));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
