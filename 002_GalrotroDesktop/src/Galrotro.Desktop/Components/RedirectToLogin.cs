using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Galrotro.Desktop.Components;

/// <summary>
/// Sends a visitor who is not signed in to the login page, with the page to come back to.
/// </summary>
[Authorize]
public class RedirectToLogin : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    protected override void OnInitialized()
        => NavigationManager.NavigateTo($"Login?returnUrl={Uri.EscapeDataString(NavigationManager.Uri)}", true);
}
