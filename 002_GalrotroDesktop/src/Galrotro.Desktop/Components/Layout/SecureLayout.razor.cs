/*
 * A Blazor layout that renders Radzen's component host, a loader and a notification component,
 * then uses AuthorizeView to show either the full page frame or only the page body. The frame
 * holds a header with the school name, the main menu, a default-password warning, the body inside
 * BootstrapBlazorRoot, and a back-to-top link. On initialization it awaits the cascaded
 * authentication state. If the user is not authenticated but the local session still holds a user
 * id, it reloads that staff record and signs in with a cookie principal. It then subscribes to
 * modal-close and log-out messages, which Dispose releases, while OnAfterRender tracks network
 * status and the current relative path.
 */
using CommonLibrary.Models.ApplicationRoles;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Claims;
using UIApplicationLayer;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Interfaces;
using UIApplicationLayer.Models;

namespace Galrotro.Desktop.Components.Layout
{
    [Authorize]
    public class SecureLayout : LayoutComponentBase, IDisposable
    {
        // A layout left behind stops hearing the log-outs and modal closes of other pages.
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

        /// <summary>
        /// Assigned only in OnInitializedAsync from the cascaded task, and stays null when no
        /// cascade exists, which is why BuildRenderTree reads it with null-conditional access.
        /// </summary>
        private AuthenticationState _authState = null!;
        [Inject]
        private INetworkState NetworkState { get; set; } = null!;
        [Inject]
        private CommonLibrary.Processor.UserLocalData SessionVariables { get; set; } = null!;
        [Inject]
        private IServiceProvider ServiceProvider { get; set; } = null!;
        [Inject]
        private Radzen.DialogService ModalService { get; set; } = null!;
        
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        /// <summary>
        /// Copied from SessionVariables.SchoolName once during initialization, so the header keeps
        /// that value for the lifetime of this layout instance.
        /// </summary>
        private string _schoolName = string.Empty;
        /// <summary>
        /// Starts as "#" so the back-to-top link has an href before the first OnAfterRender
        /// computes the real relative path.
        /// </summary>
        private string _addr = "#";
        /// <summary>
        /// Each sequence number is a fixed constant per position, which Blazor's diffing relies on
        /// to match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The stylesheet link is emitted while _authState is still null or the user is not
            // authenticated.
            if(_authState?.User.Identity?.IsAuthenticated != true)
            {
                // Injects a link to the stylesheet needed by the <RadzenComponents /> component for rendering
                __builder.AddMarkupContent(0, "<link href=\"_content/Radzen.Blazor/css/material-base.css\" rel=\"stylesheet\">");
            }
            __builder.AddMarkupContent(1, "<style type=\"text/css\">\r\n    .rz-column-title-content {\r\n        font-weight: bold;\r\n    }\r\n</style>\r\n\r\n");
            // The InteractiveServer render mode lets the Radzen host respond to the ModalService
            // calls made in CloseModal.
            __builder.OpenComponent<Radzen.Blazor.RadzenComponents>(2);
            var tmp = Microsoft.AspNetCore.Components.Web.RenderMode.InteractiveServer;
            __builder.AddComponentRenderMode(tmp);
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenComponent<Galrotro.UILibrary.Components.MiniComponent.Loader>(4);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n");
            __builder.OpenComponent<Galrotro.UILibrary.Components.MiniComponent.NofiticationAlertComponent>(6);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n");
            // Both the Authorized and NotAuthorized fragments render Body, so page content always
            // appears and only the surrounding frame depends on authentication.
            __builder.OpenComponent<AuthorizeView>(8);
            __builder.AddAttribute(9, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
            {
                __builder2.OpenComponent<Galrotro.UILibrary.Components.Menu.Headers>(10);
                __builder2.AddComponentParameter(11, "SchoolName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_schoolName));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(12, "\r\n        ");
                __builder2.OpenComponent<MainMenu>(13);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(14, "\r\n        ");
                __builder2.OpenElement(15, "main");
                __builder2.AddAttribute(16, "id", "main");
                __builder2.AddAttribute(17, "class", "main");
                __builder2.OpenComponent<Galrotro.UILibrary.Components.MiniComponent.AlertDisplayComponent>(18);
                __builder2.CloseComponent();
                // Evaluated on every render, so the warning disappears on the next render after
                // the session flag is cleared.
                if (SessionVariables.IsDefaultPassword)
                {
                    __builder2.OpenComponent<Radzen.Blazor.RadzenAlert>(19);
                    __builder2.AddComponentParameter(20, "AlertStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.AlertStyle>(Radzen.AlertStyle.Danger));
                    __builder2.AddComponentParameter(21, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.Variant>(Radzen.Variant.Flat));
                    __builder2.AddComponentParameter(22, "Shade", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.Shade>(Radzen.Shade.Lighter));
                    __builder2.AddComponentParameter(23, "AllowClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder2.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddMarkupContent(25, "\r\n                    You're using the default Password. Kindly change your password to continue...\r\n                ");
                    }
                    ));
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent<BootstrapBlazor.Components.BootstrapBlazorRoot>(26);
                __builder2.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(28, Body);
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(29, "\r\n        ");
                __builder2.OpenElement(30, "a");
                // _addr holds the path computed after the previous render, so the link points back
                // to the current page.
                __builder2.AddAttribute(31, "href", _addr);
                __builder2.AddAttribute(32, "class", "back-to-top d-flex align-items-center justify-content-center");
                __builder2.AddMarkupContent(33, "<i class=\"bi bi-arrow-up-short\"></i>");
                __builder2.CloseElement();
            }
            ));
            // Unauthenticated users get the bare body with no header, menu or alerts.
            __builder.AddAttribute(34, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) =>
            {
                __builder2.AddContent(35, Body);
            }
            ));
            __builder.CloseComponent();
        }
        /// <summary>
        /// Awaited once in OnInitializedAsync; it is null when no authentication state is cascaded
        /// from above.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState>? AuthenticationState { get; set; }
        /// <summary>
        /// Runs after every render; the subscription and redirect happen only on the first one, so
        /// handlers are not attached twice.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if(firstRender)
            {
                NetworkState.StatusChanged += NetworkStatusChanged;
                SessionVariables.IsInternetAvailable = NetworkState.IsOnline;

                // Send users still on the default password to their profile
                if (_authState.User.Identity!.IsAuthenticated && SessionVariables.IsDefaultPassword)
                {
                    NavigationManager.NavigateTo("/Pages/Profile", forceLoad: false, replace: false);
                }
            }

            #region 
            // For example, if BaseUri is 12 characters and Uri is BaseUri followed by
            // "Pages/Profile", the substring from index 12 yields "Pages/Profile". Changing _addr
            // here does not trigger a re-render, so the new path appears on the next render.
            var baseUri = NavigationManager.BaseUri;
            var currentUri = NavigationManager.Uri;
            int startIndex = baseUri.Length; // Get the length of the base URL
            _addr = currentUri.Substring(startIndex, currentUri.Length - startIndex);
            #endregion
        }
        /// <summary>
        /// InvokeAsync moves StateHasChanged onto the renderer's context, because the event may be
        /// raised from elsewhere. The returned task is discarded.
        /// </summary>
        private void NetworkStatusChanged()
        {
            SessionVariables.IsInternetAvailable = NetworkState.IsOnline;
            _ = InvokeAsync(StateHasChanged);
        }
        protected override async Task OnInitializedAsync()
        {
            if (AuthenticationState != null)
            {
                _authState = await AuthenticationState;
                // This branch restores a session: the cookie principal is gone but local data
                // still identifies a user, so the user is signed in again without credentials.
                if (!_authState!.User.Identity!.IsAuthenticated && SessionVariables.UserId != CommonLibrary.Processor.UserId.Empty)
                {
                    // Resolved on demand, so the local store and HTTP accessor are only requested
                    // when re-sign-in is needed.
                    var localData = ServiceProvider.GetRequiredService<ILocalDataAccess<CommonLibrary.Models.StaffModel>>();
                    var model = await localData.SelectOne(p => p.Id == SessionVariables.UserId);
                    if (model != null)
                    {
                        var http = ServiceProvider.GetRequiredService<IHttpContextAccessor>();
                        //Do sign in here
                        var claims = new List<Claim>(2)
                        {
                            new Claim(ClaimTypes.Email, model.Email),
                            new Claim(ClaimTypes.NameIdentifier, model.Id.ToString()),
                        };
                        // Each role becomes a claim holding its integer value, so a role whose
                        // enum value is 3 yields the claim value "3".
                        claims.AddRange(SessionVariables.Roles().Select(r => new Claim(ClaimTypes.Role, $"{(int)r}")));
                        // Giving a non-empty authentication type is what makes the identity report
                        // IsAuthenticated as true.
                        var identity = new ClaimsIdentity(claims, "Cookies");
                        var principal = new ClaimsPrincipal(identity);
                        // HttpContext is dereferenced unconditionally, so this path depends on
                        // running within a live HTTP request.
                        await http.HttpContext!.SignInAsync(principal);
                    }

                }
            }
            // Registration happens after any sign-in. The toolkit throws if the same recipient
            // registers twice for a message type, and Dispose's UnregisterAll removes these
            // registrations.
            WeakReferenceMessenger.Default.Register<ModalModel>(this, CloseModal);
            // The messenger invokes the handler without awaiting, so the async lambda runs
            // fire-and-forget.
            WeakReferenceMessenger.Default.Register<LogOutUserModel>(this, async (r, w) => await LogOut(r, w));
            _schoolName = SessionVariables.SchoolName;
        }
        /// <summary>
        /// Null messages and messages with Close false are ignored; otherwise the open Radzen
        /// dialog is closed with a null result.
        /// </summary>
        private void CloseModal(object recipient, ModalModel? e)
        {
            if (e is not null && e.Close)
            {
                ModalService.Close(null!);
            }
        }

        private async Task LogOut(object recipient, LogOutUserModel w)
        {
            // Messages with LogOut false are ignored, so only an explicit request leads to the
            // log-out route.
            if (!w.LogOut)
                return;
            // inside LogOut
            NavigationManager.NavigateTo("/Login/LogOut", forceLoad: false, replace: false);

            // Awaiting a completed task only satisfies the async signature; navigation itself is
            // synchronous.
            await Task.CompletedTask;
        }
    }
}
