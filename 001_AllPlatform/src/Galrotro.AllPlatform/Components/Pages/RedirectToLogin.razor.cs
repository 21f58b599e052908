/*
 * As soon as it initializes, this sends the user to Login with a full reload. On Windows and Mac
 * Catalyst, the current URI is escaped into a returnUrl query value.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Devices;
using System;

namespace Galrotro.AllPlatform.Components.Pages
{
    [Authorize]
    public class RedirectToLogin : ComponentBase
	{
        protected override void OnInitialized()
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI || DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst)
                NavigationManager.NavigateTo($"Login?returnUrl={Uri.EscapeDataString(NavigationManager.Uri)}", true);
            else
                NavigationManager.NavigateTo("Login", true);
        }
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
    }
}
