/*
 * A page at /Login/LogOut that, after every render, navigates to the root path without a forced
 * reload and without replacing the history entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.Processors;

namespace Galrotro.AllPlatform.Components.Pages
{
    [Authorize]
    [Route("/Login/LogOut")]
    public class LogOut : ComponentBase
	{
        protected override void OnAfterRender(bool firstRender)
        {
            NavManager.NavigateTo("/", false, false);
            base.OnAfterRender(firstRender);
        }

        [Inject]
        private NavigationManager NavManager { get; set; } = null!;
        

    }
}
