/*
 * Wraps pages in the signed-in shell: authorized users see a header with the school name, the main
 * menu, alerts, a default-password warning and the page body, while unauthorized views get the
 * body alone. On initialization it reads the state from the login authentication provider, starts
 * the web socket connection without awaiting it, and subscribes to messenger messages that close
 * modals or log out. After each render it sends a default-password user to the profile page on
 * first render and recomputes the back-to-top link. Logout clears session fields, disconnects the
 * socket, signs out the provider and goes to the login page. A static semaphore and flag keep
 * overlapping or repeated logout messages from running it twice.
 */
using AsyncAwaitBestPractices;
using CommonLibrary;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Radzen;
using Radzen.Blazor;
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using UIApplicationLayer.Interfaces;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Components.MiniComponent;
using Galrotro.AllPlatform.Processors;
using CommonLibrary.Processor;

namespace Galrotro.AllPlatform.Components.Layout;

[Authorize]
public class SecureLayout : LayoutComponentBase
{
    /// <summary>
    /// Set only when AuthState is the LoginAuthenticationStateProvider; while null the markup
    /// treats the user as signed out.
    /// </summary>
    private AuthenticationState? _authState;
    /// <summary>
    /// Static, so it is shared by every layout instance. It is set when a logout finishes and
    /// cleared whenever an authenticated state is seen.
    /// </summary>
    private static bool _loggedOut;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        IIdentity? identity = _authState?.User.Identity;
        // The default stylesheet is emitted only without an authenticated identity; signed-in
        // users get their theme link from MainMenu.
        if(identity is null || !identity.IsAuthenticated)
            __builder.AddMarkupContent(0, "<link href=\"_content/Radzen.Blazor/css/material-base.css\" rel=\"stylesheet\">");
        __builder.AddMarkupContent(1, "<style type=\"text/css\">\r\n    .rz-column-title-content {\r\n        font-weight: bold;\r\n    }\r\n</style>\r\n\r\n");
        __builder.OpenComponent<RadzenComponents>(2);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenComponent<Loader>(4);
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n");
        __builder.OpenComponent<NofiticationAlertComponent>(6);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n\r\n");
        __builder.OpenComponent<AuthorizeView>(8);
        __builder.AddAttribute(9, "Authorized", (RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            __builder2.OpenComponent<UILibrary.Components.Menu.Headers>(10);
            __builder2.AddComponentParameter(11, "SchoolName", (object?)(_schoolName));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(12, "\r\n        ");
            __builder2.OpenComponent<MainMenu>(13);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(14, "\r\n        ");
            __builder2.OpenElement(15, "main");
            __builder2.AddAttribute(16, "id", "main");
            // On WinUI the padding classes are dropped and the class becomes " main" with a
            // leading space. Elsewhere it is "rz-pt-1 rz-px-1 main".
            __builder2.AddAttribute(17, "class", (DeviceInfo.Current.Platform != DevicePlatform.WinUI ? "rz-pt-1 rz-px-1" : null) + " main");
            __builder2.OpenComponent<AlertDisplayComponent>(18);
            __builder2.CloseComponent();
            // The warning cannot be closed and renders on every pass while IsDefaultPassword stays
            // true.
            if (SessionVariables.IsDefaultPassword)
            {
                __builder2.OpenComponent<RadzenAlert>(19);
                __builder2.AddComponentParameter(20, "AlertStyle", Radzen.AlertStyle.Warning);
                __builder2.AddComponentParameter(21, "Variant", Radzen.Variant.Flat);
                __builder2.AddComponentParameter(22, "Shade", Radzen.Shade.Light);
                __builder2.AddComponentParameter(23, "AllowClose", (bool)(false));
                __builder2.AddAttribute(24, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.AddMarkupContent(25, "\r\n                    You're using the default Password. Kindly change your password to continue...\r\n                ");
                }));
                __builder2.CloseComponent();
            }
            __builder2.AddContent(26, Body);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(27, "\r\n        ");
            __builder2.OpenElement(28, "a");
            // The href holds the relative URI computed in OnAfterRender and starts as "#" before
            // the first render.
            __builder2.AddAttribute(29, "href", _addr);
            __builder2.AddAttribute(30, "class", "back-to-top d-flex align-items-center justify-content-center");
            __builder2.AddMarkupContent(31, "<i class=\"bi bi-arrow-up-short\"></i>");
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(32, "NotAuthorized", (RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            __builder2.AddContent(33, Body);
        }));
        __builder.CloseComponent();
    }

    

    protected override void OnAfterRender(bool firstRender)
    {
        
        // This relies on OnInitializedAsync having set _authState and its identity. The profile
        // redirect happens only on the first render.
        if (firstRender && _authState!.User.Identity!.IsAuthenticated)
        {
            _loggedOut = false;
            if(SessionVariables.IsDefaultPassword)
                NavigationManager.NavigateTo("/Pages/Profile", false, false);
        }
        string? baseUri = NavigationManager.BaseUri;
        string? uri = NavigationManager.Uri;
        int startPos = baseUri.Length;
        // This keeps the part of the URI after the base. For example, a 10-character BaseUri and a
        // 25-character Uri leave the last 15 characters as the href.
        _addr = uri.Substring(startPos, uri.Length - startPos);

    }

    protected override async Task OnInitializedAsync()
    {
        if (AuthState is LoginAuthenticationStateProvider authenticationState)
        {
            _authState = await authenticationState.GetAuthenticationStateAsync();
            if(_authState.User.Identity?.IsAuthenticated??false)
            {
                _loggedOut = false;
                // The connect task is not awaited, so initialization does not wait for the socket.
                ServiceProvider.GetRequiredService<IWebSocketConnection>().ConnectWebSocket(false).SafeFireAndForget();
            }
        }
        // Messages of these types sent from anywhere reach CloseModal and LogoutUser while this
        // layout is alive.
        WeakReferenceMessenger.Default.Register<ModalModel>(this, CloseModal);
        WeakReferenceMessenger.Default.Register<LogOutUserModel>(this, LogoutUser);
        // The school name is read once here, so the header shows the value present at
        // initialization.
        _schoolName = SessionVariables.SchoolName;
    }
    private void CloseModal(object recipient, ModalModel e)
    {
        // Only a message with Close set shuts the current dialog; other ModalModel messages are
        // ignored.
        if (e.Close)
            ModalService.Close();
    }

    [Inject]
    private AuthenticationStateProvider AuthState { get; set; } = null!;

    [Inject]
    private UserLocalData SessionVariables { get; set; } = null!;

    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = null!;

    [Inject]
    private DialogService ModalService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    private string _schoolName = string.Empty;
    private string _addr = "#";

    /// <summary>
    /// A single slot, static so all layout instances serialize logout through it.
    /// </summary>
    private readonly static SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Messenger handlers return void, so this wrapper awaits the Task-returning logout.
    /// </summary>
    private async void LogoutUser(object r, LogOutUserModel w)
    {
        await BLogoutUser(r, w);
    }
    private async Task BLogoutUser(object r, LogOutUserModel w)
    {
        
        // The wait allows up to 20 seconds for the slot. On timeout the message is dropped and
        // nothing is released, since nothing was acquired.
        if (!await SemaphoreSlim.WaitAsync(TimeSpan.FromSeconds(20))) return;
        // This early exit sits before the try/finally, so it must release the slot itself.
        if (!w.LogOut || _loggedOut)
        {
            SemaphoreSlim.Release();
            return;
        }
        try
        {
            // Clears identity, school and token fields and resets PageTitle to the default title.
            SessionVariables.LicenseId = LicenseId.Empty;
            SessionVariables.UserId = UserId.Empty;
            SessionVariables.SchoolName = string.Empty;
            SessionVariables.PageTitle = "Contoso Academy";
            SessionVariables.JwtToken = string.Empty;
            SessionVariables.RefreshToken = string.Empty;
            SessionVariables.IsLoggedIn = false;
            try
            {
                // Disconnect failures are swallowed so the local sign-out and navigation still
                // happen.
                await ServiceProvider.GetRequiredService<IWebSocketConnection>().Disconnect();
            }
            catch
            {
                /*ignore*/
            }
            if (AuthState is LoginAuthenticationStateProvider authenticationState)
            {
                authenticationState.LogOut();
            }
            NavigationManager.NavigateTo("/Login", false, false);
            // Set while still holding the slot, so a queued logout message sees it and returns at
            // once.
            _loggedOut = true;
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }
}
