/*
 * Drives the desktop LoginController and ApplicationStartUp against a TestHost, with no browser
 * involved. Administrator, wrong and empty credentials each end in a redirect back to the login
 * page carrying an error, and nothing is stored or logged in. A prepared signed-in state is
 * resumed by LoadStartUp and then shown on the Home page and the side menu. LogOut clears the
 * stored credentials and the session, so a later start-up no longer resumes the user.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.Desktop.Controllers;
using Galrotro.Desktop.DataAccess;
using Galrotro.Desktop.Processors;
using Galrotro.UILibrary;
using Galrotro.UILibrary.Components.Menu;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace Galrotro.Tests;

public class LoginTests
{
    /// <summary>
    /// The controller is built by hand from the host's services, the HTTP client service and the
    /// shared UserLocalData.
    /// </summary>
    private static LoginController Controller(TestHost host)
        => new(host.Services, host.Get<IHttpClientService>(), host.Get<UserLocalData>());

    [Fact]
    public async Task LoginWithTheAdministratorEndsAtTheRefusedLicence()
    {
        await using var host = await TestHost.StartAsync();
        var admin = host.ServerSettings.GetSection("Administrator");

        // The email is padded with spaces and upper-cased. It still leads to the disabled-licence
        // redirect rather than the invalid-credentials one, so it was matched to the administrator
        // despite case and spaces.
        var result = await Controller(host).Login(new CommonUserModel { Email = $" {admin["Email"]!.ToUpper()} ", Password = admin["Password"]! }, CancellationToken.None);

        Assert.Equal("/Login?Error=disabled", Assert.IsType<RedirectResult>(result).Url);
        Assert.Null(SecureCredentials.GetData());
        Assert.False(host.Get<UserLocalData>().IsLoggedIn);
    }

    /// <summary>
    /// A wrong password and empty fields give different error redirects. Both are compared as exact
    /// URLs.
    /// </summary>
    [Theory]
    [InlineData("admin@galrotro.school", "wrong-password", "/Login?Error=Invalid Email Address or Password")]
    [InlineData("", "", "/Login?Error=empty")]
    public async Task LoginRefusesWrongOrEmptyCredentials(string email, string password, string redirect)
    {
        await using var host = await TestHost.StartAsync();

        var result = await Controller(host).Login(new CommonUserModel { Email = email, Password = password }, CancellationToken.None);

        Assert.Equal(redirect, Assert.IsType<RedirectResult>(result).Url);
    }

    [Fact]
    public async Task RestartBehindTheLicenceCheckResumesTheUserAndHomeGreetsThem()
    {
        await using var host = await TestHost.StartAsync();
        // SignedInStateAsync prepares the stored state. LoadStartUp then fills the UserLocalData
        // singleton, including its roles.
        await host.SignedInStateAsync();

        await host.Get<ApplicationStartUp>().LoadStartUp();

        var session = host.Get<UserLocalData>();
        Assert.True(session.IsLoggedIn);
        Assert.Equal(host.AdminId, session.UserId);
        Assert.Equal("Galrotro Demonstration College", session.SchoolName);
        Assert.Contains(ApplicationRoles.Roles.CreateSession, session.Roles());

        // A separate bunit context registers only the session, the three local stores and Radzen,
        // which is what Home and SideBarMenu are given here.
        await using var ui = new BunitContext();
        ui.Services.AddSingleton(session);
        ui.Services.AddTransient(_ => host.Get<ILocalDataAccess<StaffModel>>());
        ui.Services.AddTransient(_ => host.Get<ILocalDataAccess<SchoolSessionModel>>());
        ui.Services.AddTransient(_ => host.Get<ILocalDataAccess<TermModel>>());
        ui.Services.AddRadzenComponents();
        ui.JSInterop.Mode = JSRuntimeMode.Loose;

        var home = ui.Render<Home>();
        home.WaitForAssertion(() => Assert.Contains("Hello Okafor Adaeze", home.Markup));
        Assert.Contains("Galrotro Demonstration College", home.Markup);

        // No session exists yet, so the menu offers the school's settings group alone.
        var menu = ui.Render<SideBarMenu>();
        menu.WaitForAssertion(() => Assert.Contains("School Settings", menu.Markup));
        Assert.DoesNotContain("Inventory and Sales", menu.Markup);
    }

    [Fact]
    public async Task LogOutReturnsToLoginAndARestartNoLongerResumes()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInStateAsync();
        await host.Get<ApplicationStartUp>().LoadStartUp();

        // LogOut receives an HttpContext whose services carry cookie authentication, for the
        // sign-out it performs.
        var http = new DefaultHttpContext
        {
            RequestServices = new ServiceCollection().AddLogging().AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie().Services.BuildServiceProvider()
        };
        var controller = Controller(host);
        controller.ControllerContext = new ControllerContext { HttpContext = http };

        var result = await controller.LogOut(host.Get<IUserDb>());

        Assert.Equal("/Login", Assert.IsType<RedirectResult>(result).Url);
        Assert.Null(SecureCredentials.GetData());
        var session = host.Get<UserLocalData>();
        Assert.False(session.IsLoggedIn);

        // Start-up runs again after logging out, and the session stays logged out with an empty
        // UserId.
        await host.Get<ApplicationStartUp>().LoadStartUp();
        Assert.False(session.IsLoggedIn);
        Assert.Equal(UserId.Empty, session.UserId);
    }
}
