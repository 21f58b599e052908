/*
 * Renders the sign-in page: a card with a picture beside a form that posts email and password to
 * /Login/Login, an online or offline badge, an error banner and the assembly version.
 * OnInitializedAsync copies the network state into UserLocalData, subscribes to status changes and
 * sends a user who is already signed in to the root page before anything else runs. Otherwise it
 * registers for internet notices that enable or disable the Login button and turns the Error query
 * value into banner text. Dispose drops the messenger registration when the page goes away.
 */
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using UIApplicationLayer.Interfaces;
using UIApplicationLayer.Models;

namespace Galrotro.Desktop.Components;

/// <summary>
/// AllowAnonymous lets signed-out users reach this page even though Authorize is also present, so
/// the route view renders it rather than redirecting.
/// </summary>
[Authorize]
[AllowAnonymous]
[Route("/Login")]
public class Login : ComponentBase, IDisposable
{
    // A page left behind stops hearing the internet notices.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// One model lives for the life of the page; the two-way bindings below write straight into it,
    /// and the form submits its values.
    /// </summary>
    private readonly LoginUserModel _user = new();

    /// <summary>
    /// An empty or blank value means no banner is drawn; it is set once, from the query string,
    /// during initialization.
    /// </summary>
    private string ErrorMessage { get; set; } = string.Empty;

    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationState { get; set; }

    [Inject] private INetworkState? NetworkState { get; set; }
    [Inject] private NavigationManager? NavigationManager { get; set; }
    [Inject] private UserLocalData? SessionVariables { get; set; }

    private bool _busy;
    /// <summary>
    /// Feeds the button's Disabled parameter and is set by internet notices, where false
    /// availability gives true here.
    /// </summary>
    private bool _buttonDisabled;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders;
        // the nested fragments continue the count instead of restarting it.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "vh-100");
        builder.AddAttribute(2, "style", "background-color: #9A616D;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container rz-py-5 h-100");
        builder.OpenComponent<RadzenRow>(5);
        builder.AddComponentParameter(6, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(7, "JustifyContent", JustifyContent.Center);
        builder.AddComponentParameter(8, "class", "rz-h-100");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(outerRow =>
        {
            outerRow.OpenComponent<RadzenColumn>(10);
            outerRow.AddComponentParameter(11, "SizeXL", 10);
            outerRow.AddAttribute(12, "ChildContent", (RenderFragment)(outerColumn =>
            {
                outerColumn.OpenComponent<RadzenCard>(13);
                outerColumn.AddComponentParameter(14, "Style", "border-radius: 1rem;");
                outerColumn.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenRow>(16);
                    card.AddComponentParameter(17, "Gap", "0");
                    card.AddComponentParameter(18, "AlignItems", AlignItems.Center);
                    card.AddAttribute(19, "ChildContent", (RenderFragment)(innerRow =>
                    {
                        innerRow.OpenComponent<RadzenColumn>(20);
                        innerRow.AddComponentParameter(21, "SizeMD", 6);
                        innerRow.AddComponentParameter(22, "SizeLG", 5);
                        innerRow.AddComponentParameter(23, "class", "rz-display-none rz-display-md-block");
                        innerRow.AddAttribute(24, "ChildContent", (RenderFragment)(pictureColumn =>
                        {
                            pictureColumn.AddMarkupContent(25, "<img src=\"_content/ManagementUI/Images/login_pic.webp\" alt=\"login form\" class=\"img-fluid\" style=\"border-radius: 1rem 0 0 1rem;\">");
                        }));
                        innerRow.CloseComponent();
                        innerRow.AddMarkupContent(26, "\r\n                        ");
                        innerRow.OpenComponent<RadzenColumn>(27);
                        innerRow.AddComponentParameter(28, "SizeMD", 6);
                        innerRow.AddComponentParameter(29, "SizeLG", 7);
                        innerRow.AddComponentParameter(30, "class", "");
                        innerRow.AddAttribute(31, "ChildContent", (RenderFragment)(formColumn =>
                        {
                            formColumn.OpenElement(32, "div");
                            formColumn.AddAttribute(33, "class", "pb-1 text-end pe-0");
                            // The status is read at render time, and the two branches use
                            // different sequence numbers (34 and 35), so a change of status swaps
                            // one image frame for the other.
                            if (NetworkState!.IsOnline)
                            {
                                formColumn.AddMarkupContent(34, "<img src=\"_content/ManagementUI/Images/online.png\" width=\"100\" alt=\"Online Status\">");
                            }
                            else
                            {
                                formColumn.AddMarkupContent(35, "<img src=\"_content/ManagementUI/Images/offline.png\" width=\"100\" alt=\"Offline Status\">");
                            }
                            formColumn.CloseElement();
                            formColumn.AddMarkupContent(36, "\r\n                            ");
                            // Data binds the form to _user, Action and Method give it a post
                            // target, and Submit runs LoginUser to show the loader.
                            formColumn.OpenComponent<RadzenTemplateForm<LoginUserModel>>(37);
                            formColumn.AddComponentParameter(38, "Data", _user);
                            formColumn.AddComponentParameter(39, "Action", "/Login/Login");
                            formColumn.AddComponentParameter(40, "Method", "post");
                            formColumn.AddComponentParameter(41, "Submit", EventCallback.Factory.Create<LoginUserModel>(this, LoginUser));
                            // The edit context passed to the fragment is not used; the fields bind
                            // to _user directly.
                            formColumn.AddAttribute(42, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                            {
                                form.OpenComponent<RadzenFieldset>(43);
                                form.AddComponentParameter(44, "Text", "Sign in to your account");
                                form.AddAttribute(45, "ChildContent", (RenderFragment)(fieldset =>
                                {
                                    fieldset.OpenComponent<RadzenCard>(46);
                                    fieldset.AddComponentParameter(47, "class", "mt-2 mb-3");
                                    fieldset.AddAttribute(48, "ChildContent", (RenderFragment)(emailCard =>
                                    {
                                        emailCard.OpenComponent<RadzenText>(49);
                                        emailCard.AddComponentParameter(50, "TextStyle", TextStyle.Subtitle2);
                                        emailCard.AddComponentParameter(51, "Text", "Email Address");
                                        emailCard.CloseComponent();
                                        emailCard.AddMarkupContent(52, "\r\n                                        ");
                                        emailCard.OpenComponent<RadzenTextBox>(53);
                                        emailCard.AddComponentParameter(54, "Placeholder", "Enter Email Address");
                                        // The Name values are the field names a form post sends,
                                        // here Email and Password.
                                        emailCard.AddComponentParameter(55, "Name", "Email");
                                        emailCard.AddComponentParameter(56, "AutoCompleteType", AutoCompleteType.Email);
                                        emailCard.AddComponentParameter(57, "class", "form-control");
                                        emailCard.AddComponentParameter(58, "aria-label", "Email Address");
                                        // Value, ValueChanged and ValueExpression together make a
                                        // two-way binding: typing calls the setter on _user, and
                                        // the expression tells the form which model field this
                                        // input stands for.
                                        emailCard.AddComponentParameter(59, "Value", _user.Email);
                                        emailCard.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _user.Email = value));
                                        emailCard.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => _user.Email));
                                        emailCard.CloseComponent();
                                    }));
                                    fieldset.CloseComponent();
                                    fieldset.AddMarkupContent(62, "\r\n                                    ");
                                    fieldset.OpenComponent<RadzenCard>(63);
                                    fieldset.AddComponentParameter(64, "class", "mt-3 mb-3");
                                    fieldset.AddAttribute(65, "ChildContent", (RenderFragment)(passwordCard =>
                                    {
                                        passwordCard.OpenComponent<RadzenText>(66);
                                        passwordCard.AddComponentParameter(67, "TextStyle", TextStyle.Subtitle2);
                                        passwordCard.AddComponentParameter(68, "Text", "Password");
                                        passwordCard.CloseComponent();
                                        passwordCard.AddMarkupContent(69, "\r\n                                        ");
                                        passwordCard.OpenComponent<RadzenPassword>(70);
                                        passwordCard.AddComponentParameter(71, "Name", "Password");
                                        passwordCard.AddComponentParameter(72, "AutoCompleteType", AutoCompleteType.CurrentPassword);
                                        passwordCard.AddComponentParameter(73, "aria-label", "Enter password");
                                        passwordCard.AddComponentParameter(74, "id", "Password");
                                        passwordCard.AddComponentParameter(75, "class", "form-control");
                                        passwordCard.AddComponentParameter(76, "Placeholder", "Enter password");
                                        // Bound like the email field, but the input masks the
                                        // characters and asks the browser for the current
                                        // password.
                                        passwordCard.AddComponentParameter(77, "Value", _user.Password);
                                        passwordCard.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _user.Password = value));
                                        passwordCard.AddComponentParameter(79, "ValueExpression", (Expression<Func<string>>)(() => _user.Password));
                                        passwordCard.CloseComponent();
                                    }));
                                    fieldset.CloseComponent();
                                    fieldset.AddMarkupContent(80, "\r\n                                    ");
                                    fieldset.OpenElement(81, "div");
                                    fieldset.AddAttribute(82, "class", "mt-4 text-end");
                                    fieldset.OpenComponent<RadzenButton>(83);
                                    // IsBusy and Disabled are read from the fields on each render,
                                    // so a change to either shows only after the page renders
                                    // again.
                                    fieldset.AddComponentParameter(84, "IsBusy", _busy);
                                    fieldset.AddComponentParameter(85, "ButtonType", ButtonType.Submit);
                                    fieldset.AddComponentParameter(86, "Text", "Login");
                                    fieldset.AddComponentParameter(87, "Icon", "login");
                                    fieldset.AddComponentParameter(88, "Disabled", _buttonDisabled);
                                    fieldset.AddComponentParameter(89, "ButtonStyle", ButtonStyle.Info);
                                    fieldset.CloseComponent();
                                    fieldset.CloseElement();
                                }));
                                form.CloseComponent();
                            }));
                            formColumn.CloseComponent();
                            // The banner is drawn only when initialization produced non-blank
                            // text; for example, a missing Error value leaves it empty and hides
                            // the banner.
                            if (!string.IsNullOrWhiteSpace(ErrorMessage))
                            {
                                formColumn.OpenElement(90, "div");
                                formColumn.AddAttribute(91, "class", "mt-4 alert-warning h6 text-center");
                                formColumn.AddContent(92, ErrorMessage);
                                formColumn.CloseElement();
                            }
                            formColumn.OpenElement(93, "div");
                            formColumn.AddAttribute(94, "class", "mt-3 text-end");
                            formColumn.AddAttribute(95, "style", "font-size: 0.7rem");
                            formColumn.AddMarkupContent(96, "\r\n                                v: ");
                            // Shows the version of the executing assembly, read directly at render
                            // time rather than from the session data.
                            formColumn.AddContent(97, Assembly.GetExecutingAssembly().GetName().Version);
                            formColumn.CloseElement();
                        }));
                        innerRow.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                outerColumn.CloseComponent();
            }));
            outerRow.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The order matters: the network state is recorded and subscribed before the authentication
    /// check, so even an early redirect leaves the session flag current.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        SessionVariables!.IsInternetAvailable = NetworkState!.IsOnline;
        NetworkState.StatusChanged += NetworkStatusChanged;

        if (AuthenticationState is not null)
        {
            var state = await AuthenticationState;
            // The ! assumes the user always has an identity; IsAuthenticated decides whether the
            // login form is needed at all.
            if (state.User.Identity!.IsAuthenticated)
            {
                // forceLoad reloads the whole app at the root, and replace keeps the login page
                // out of the history so Back does not return to it.
                NavigationManager!.NavigateTo("/", forceLoad: true, replace: true);
                // Returning here skips the messenger registration and the error parsing, because
                // the page is leaving.
                return;
            }
        }

        // The handler only sets the flag; the button changes state on the next render of this
        // page.
        WeakReferenceMessenger.Default.Register<NotifyInternetModel>(this, (_, m) =>
        {
            _buttonDisabled = !m.IsAvailable;
        });

        // For example, "/Login?Error=conn" gives "conn" and the banner "Error connecting to
        // server", and "?Error=100" gives the disabled-account text.
        var r = GetQueryParam("Error");
        var errorMessage = r switch
        {
            "empty" => "Email Address and Password cannot be empty",
            "conn" => "Error connecting to server",
            "disabled" => "School License is disabled!!!",
            "1" => "Error signing in!",
            "2" => "Error Querying School License",
            "3" => "Error getting User Details",
            "5" => "Error getting user roles. Kindly login again",
            "100" => "Your account has been disabled. Kindly contact the admin",
            _ => r
        };

        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// The status event may be raised outside the renderer's context, so InvokeAsync moves the
    /// render request onto it after the session flag is updated.
    /// </summary>
    private void NetworkStatusChanged()
    {
        SessionVariables!.IsInternetAvailable = NetworkState!.IsOnline;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// ParseQueryString accepts the query with its leading "?", and a missing parameter gives an
    /// empty string rather than null, so callers need no null check.
    /// </summary>
    private string GetQueryParam(string paramName)
    {
        var uri = new UriBuilder(NavigationManager!.Uri);
        var query = HttpUtility.ParseQueryString(uri.Query);
        return query[paramName] ?? "";
    }

    /// <summary>
    /// Only shows the loader; the form's own post to its Action carries the credentials.
    /// </summary>
    private static void LoginUser()
    {
        Functions.ShowLoader(true);
    }

    /// <summary>
    /// Email carries required and email-format annotations that a validator reading data
    /// annotations will apply; Password carries none.
    /// </summary>
    private class LoginUserModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;
    }
}
