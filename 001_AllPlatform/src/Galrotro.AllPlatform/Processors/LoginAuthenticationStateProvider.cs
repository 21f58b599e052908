/*
 * Keeps the Blazor authentication state for the app in a ClaimsPrincipal field, which
 * GetAuthenticationStateAsync returns as it stands. LogInAsync builds a principal from a user and
 * role model passed in. LocalLogin restores a login from JSON kept in MAUI SecureStorage, checking
 * the staff, license, role and refresh-token records through services resolved from the provider
 * and filling the shared UserLocalData object. LogOut deletes the stored entry and resets to an
 * anonymous principal. Each of these paths calls NotifyAuthenticationStateChanged so subscribers
 * receive the new state.
 */
using System.Security.Claims;
using System.Text.Json;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace Galrotro.AllPlatform.Processors;

public class LoginAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly UserLocalData _sessionVariables;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Starts as a principal whose identity has no authentication type, so it is unauthenticated;
    /// the login paths replace it and LogOut resets it.
    /// </summary>
    private ClaimsPrincipal _currentUser;

    public LoginAuthenticationStateProvider(UserLocalData sessionVariables, IServiceProvider serviceProvider)
    {
        _sessionVariables = sessionVariables;
        _serviceProvider = serviceProvider;
        _currentUser = new ClaimsPrincipal(new ClaimsIdentity());
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        return Task.FromResult(new AuthenticationState(_currentUser));
    }

    public Task LocalLogin()
    {
        // The restore task is passed to the notifier without being awaited, so listeners get the
        // state once the secure-storage restore finishes.
        var loginTask = GetUserAsync();
        NotifyAuthenticationStateChanged(loginTask);
        return loginTask;
    }

    public Task LogInAsync(CommonUserModel login, UserRolesModel roles)
    {
        // Runs synchronously, so the task is already completed when it reaches the notifier.
        Task<AuthenticationState> LogInAsyncCore()
        {
            var authenticatedUser = Authenticate(login, roles);
            _currentUser = authenticatedUser;
            return Task.FromResult(new AuthenticationState(_currentUser));
        }

        var loginTask = LogInAsyncCore();
        NotifyAuthenticationStateChanged(loginTask);

        return loginTask;
    }

    private async Task<ClaimsPrincipal> LocalLogin(SecureStorageModel data)
    {
        // This anonymous principal is returned by every failed check, and each of those branches
        // also deletes the stored entry so a later restore does not retry it.
        var currentUser = new ClaimsPrincipal(new ClaimsIdentity());
        var staffService = _serviceProvider.GetRequiredService<ILocalDataAccess<StaffModel>>();
        var user = await staffService.SelectOne(p => p.Id == data.UserId);

        if (user == null)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
            return currentUser;
        }

        _sessionVariables.IsDefaultPassword = user.IsPasswordReset;

        var licenseService = _serviceProvider.GetRequiredService<ILocalDataAccess<LicenseModel>>();
        var license = await licenseService.SelectOne(p => p.Id == user.LicenseId);

        if (license == null)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
            return currentUser;
        }

        var userRoleService = _serviceProvider.GetRequiredService<ILocalDataAccess<UserRolesModel>>();
        var userRole = await userRoleService.SelectOne(p => p.UserId == user.Id);

        if (userRole == null)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
            return currentUser;
        }

        // Check if the refresh token has not expired
        var refreshTokenService = _serviceProvider.GetRequiredService<ILocalDataAccess<RefreshTokenModel>>();
        var refreshToken = await refreshTokenService.SelectOne(p => p.UserId == data.UserId);

        // A missing record counts as expired, as does an Expired value earlier than the local time
        // now.
        if (refreshToken is null || refreshToken.Expired < DateTime.Now)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
            return currentUser;
        }

        if (!string.IsNullOrWhiteSpace(data.CurrentTheme))
        {
            _sessionVariables.CurrentTheme = data.CurrentTheme;
        }

        // Clearing before adding stops roles from a previous user carrying over.
        _sessionVariables.ClearRoles();
        _sessionVariables.Roles(userRole.Roles);

        _sessionVariables.LicenseId = license.Id;
        _sessionVariables.UserId = user.Id;
        _sessionVariables.AdminId = license.AdminId;
        _sessionVariables.SchoolName = license.SchoolName;
        _sessionVariables.IsLoggedIn = true;

        WeakReferenceMessenger.Default.Send(new PageTitleModel
        {
            Title = $"{_sessionVariables.SchoolName} - School Management"
        });

        // A user with this DbName gets claims without the session and term lookup, so TermId and
        // SessionId keep whatever values they had.
        if (user.DbName == "Exam__Administrator")
        {
            return Authenticate(user, userRole);
        }

        var schoolSessionService = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolSessionModel>>();

        var termService = _serviceProvider.GetRequiredService<ILocalDataAccess<TermModel>>();
        var activeSession = await schoolSessionService.SelectOne(p => p.LicenseId == license.Id && p.IsSessionActive == true);

        var activeTerm = await termService.SelectOne(p => p.LicenseId == license.Id && p.IsActive == true);

        // When no active record is found, the existing TermId and SessionId values are kept rather
        // than cleared.
        if (activeTerm != null)
        {
            _sessionVariables.TermId = activeTerm.Id;
        }

        if (activeSession != null)
        {
            _sessionVariables.SessionId = activeSession.Id;
        }

        return Authenticate(user, userRole);
    }

    static ClaimsPrincipal Authenticate(CommonUserModel staff, UserRolesModel roles)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.Email, staff.Email),
            new(ClaimTypes.NameIdentifier, staff.Id.ToString())
        };

        // Roles become integer strings, so an enum value of 2 becomes the claim value "2", and
        // role checks must compare against these numbers.
        claims.AddRange(roles.Roles.Select(r => new Claim(ClaimTypes.Role, $"{(int)r}")));

        // Passing an authentication type makes IsAuthenticated true, unlike the anonymous
        // identities built elsewhere in this class.
        var claimsIdentity = new ClaimsIdentity(claims, "GalrotroApp");
        return new ClaimsPrincipal(claimsIdentity);
    }

    public void LogOut()
    {
        // The finally block makes the state reset and the notification happen even if removing the
        // entry throws.
        try
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
        }
        finally
        {
            _currentUser = new ClaimsPrincipal(new ClaimsIdentity());
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(_currentUser)));
        }
    }

    private async Task<AuthenticationState> GetUserAsync()
    {
        var jsonString = await SecureStorage.Default.GetAsync("kLLaoviMJtYUFH4A1FPc7X");

        // With nothing stored, the current principal is returned unchanged; it is anonymous unless
        // an earlier login replaced it.
        if (string.IsNullOrWhiteSpace(jsonString))
        {
            return new AuthenticationState(_currentUser);
        }

        // Malformed JSON makes Deserialize throw a JsonException, which escapes through the task;
        // only a literal null result is handled below.
        var data = JsonSerializer.Deserialize<SecureStorageModel>(jsonString);

        if (data == null)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
            return new AuthenticationState(_currentUser);
        }

        _currentUser = await LocalLogin(data);

        // With the null-conditional, a principal that has no Identity skips this removal.
        // LocalLogin's failure branches have already removed the entry.
        if (_currentUser.Identity?.IsAuthenticated == false)
        {
            SecureStorage.Default.Remove("kLLaoviMJtYUFH4A1FPc7X");
        }
        return new AuthenticationState(_currentUser);
    }
}
