/*
 * Signs a desktop user in and out. Login checks the form, then queries the server in a fixed
 * order: login, license, user details, school settings and roles. It saves database credentials
 * through SecureCredentials and writes each result into local stores resolved from the service
 * provider. It then fills the shared UserLocalData session object and issues a cookie sign-in.
 * Each failed step redirects to /Login with an Error query value. LogOut resets session fields,
 * disconnects the websocket, deletes stored credentials, disposes the user database and signs the
 * cookie out.
 */
using System.Security.Claims;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using Galrotro.Desktop.DataAccess;
using Galrotro.Desktop.Processors;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using AsyncAwaitBestPractices;

namespace Galrotro.Desktop.Controllers;

[Route("[controller]")]
[ApiController]
public class LoginController : ControllerBase
{
    /// <summary>
    /// Used to resolve local data stores and background services on demand inside each action, not
    /// through the constructor.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IHttpClientService _client;
    /// <summary>
    /// Shared session state read elsewhere; Login fills it and LogOut resets it.
    /// </summary>
    private readonly UserLocalData _sessionVariables;

    public LoginController(IServiceProvider serviceProvider, IHttpClientService client, UserLocalData sessionVariables)
    {
        _serviceProvider = serviceProvider;
        _client = client;
        _sessionVariables = sessionVariables;
    }

    [HttpPost("Login")]
    [AllowAnonymous]
    public async Task<IActionResult> Login([FromForm] CommonUserModel commonUser, CancellationToken ctl)
    {
        // Null, empty or whitespace-only email or password stops here before any server call.
        if (string.IsNullOrWhiteSpace(commonUser.Email) || string.IsNullOrWhiteSpace(commonUser.Password))
            return Redirect("/Login?Error=empty");

        try
        {
            StaffModel user = new()
            {
                Email = commonUser.Email.Replace(" ", "").ToLowerInvariant(),
                Password = commonUser.Password
            };

            QueryMessage? message = await _client.HttpClientQuery<QueryMessage>(user, "Login", "Login", ctl);

            if (message is null)
                return Redirect("/Login?Error=conn");

            // A non-success status passes the server's message text straight through as the Error
            // value.
            if (message.StatusCode != QueryMessage.Status.Success)
                return Redirect($"/Login?Error={message.Message}");

            // On success the message text carries the JSON sign-in response; malformed JSON throws
            // and is handled by the catch below.
            UserSignedInResponseModel? userSignedInResponse = JsonSerializer.Deserialize<UserSignedInResponseModel>(message.Message);
            if (userSignedInResponse is null)
                return Redirect("/Login?Error=1");

            // Tokens are stored before any further query, so they are already set for the license,
            // details and roles calls.
            _sessionVariables.JwtToken = userSignedInResponse.JwtToken;
            _sessionVariables.RefreshToken = userSignedInResponse.RefreshToken;

            LicenseModel? checkLicense = await _client.HttpClientQuery<LicenseModel>(new LicenseModel { Id = userSignedInResponse.LicenseId}, "Administration", "QueryLicense", ctl);
            if (checkLicense is null)
                return Redirect("/Login?Error=2");

            if (!checkLicense.IsActive)
                return Redirect("/Login?Error=disabled");

            StaffModel? userDetails = await _client.HttpClientQuery<StaffModel>(null, "User", "GetDetails", ctl);
            if (userDetails is null)
                return Redirect("/Login?Error=3");

            // Falls back to an empty record when nothing is stored yet, so the with-copies below
            // always have a source.
            SecureStorageModel? credentials = SecureCredentials.GetData() ?? new SecureStorageModel();

            if (!userDetails.IsAccountActive)
            {
                // The with-copy keeps the other stored fields and blanks only the user id and
                // database name and password.
                SecureStorageModel updateModel = credentials with
                {
                    UserId = UserId.Empty,
                    DatabaseName = "",
                    DatabasePassword = ""
                };

                SecureCredentials.EncryptData(updateModel);

                return Redirect("/Login?Error=100");
            }

            SecureStorageModel updateCredentials = credentials with
            {
                UserId = userDetails.Id,
                DatabaseName = userDetails.DbName,
                DatabasePassword = userDetails.DbPassword
            };

            SecureCredentials.EncryptData(updateCredentials);

            // The wait honours the cancellation token; a cancellation throws and ends up in the
            // catch as an Error redirect.
            await Task.Delay(TimeSpan.FromSeconds(2), ctl);

            // Update the user local data
            ILocalDataAccess<LicenseModel> updateLicense = _serviceProvider.GetRequiredService<ILocalDataAccess<LicenseModel>>();
            await updateLicense.Update(checkLicense);

            ILocalDataAccess<RefreshTokenModel> refreshTokenDb = _serviceProvider.GetRequiredService<ILocalDataAccess<RefreshTokenModel>>();
            RefreshTokenModel? checkRefreshToken = await refreshTokenDb.SelectOne(p => p.UserId == userDetails.Id && p.LicenseId == userDetails.LicenseId);

            checkRefreshToken ??= new RefreshTokenModel
            {
                Id = RefreshTokenId.New(),
                UserId = userDetails.Id,
                LicenseId = userDetails.LicenseId
            };

            // The copy stamps the new tokens, their expiry and the current UTC time onto either
            // the found or the new record.
            RefreshTokenModel updateRefresh = checkRefreshToken with
            {
                RefreshToken = userSignedInResponse.RefreshToken,
                Expired = userSignedInResponse.RefreshExpired,
                JwtToken = userSignedInResponse.JwtToken,
                LastModified = DateTimeOffset.UtcNow
            };

            await refreshTokenDb.Update(updateRefresh);

            // Update school settings
            SchoolSettingsModel? adminSchoolData = await _client.HttpClientQueryGet<SchoolSettingsModel>("", "School", "QuerySettings", ctl);
            // Missing school settings are skipped and do not fail the login.
            if (adminSchoolData is not null)
            {
                ILocalDataAccess<SchoolSettingsModel> schoolDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolSettingsModel>>();
                await schoolDb.Update(adminSchoolData);
            }

            _sessionVariables.LicenseId = userDetails.LicenseId;
            _sessionVariables.UserId = userDetails.Id;
            _sessionVariables.AdminId = checkLicense.AdminId;
            _sessionVariables.SchoolName = checkLicense.SchoolName;

            UserRolesModel? userRole = await _client.HttpClientQueryGet<UserRolesModel>($"{userDetails.Id}", "User", "Roles", ctl);
            if (userRole is null)
                return Redirect("/Login?Error=5");

            ILocalDataAccess<StaffModel> userDb = _serviceProvider.GetRequiredService<ILocalDataAccess<StaffModel>>();
            await userDb.Update(userDetails);

            _sessionVariables.IsDefaultPassword = userDetails.IsPasswordReset;

            ILocalDataAccess<UserRolesModel> rolesDb = _serviceProvider.GetRequiredService<ILocalDataAccess<UserRolesModel>>();
            await rolesDb.Update(userRole);

            // Populate the session variables
            _sessionVariables.ClearRoles();
            // Old roles are cleared before the new list is applied. IsLoggedIn is set only after
            // every required query has succeeded.
            _sessionVariables.Roles(userRole.Roles);
            _sessionVariables.IsLoggedIn = true;

            // Upstream from the server records
            if (userDetails.DbName != "Exam__Administrator")
            {
                // Sync and websocket start without being awaited, so login does not wait for them
                // and their exceptions do not reach the catch below.
                var syncService = _serviceProvider.GetRequiredService<IClientServerSynchronization>();
                syncService.StartUpSync(false).SafeFireAndForget();

                var wsService = _serviceProvider.GetRequiredService<IWebSocketConnection>();
                wsService.ConnectWebSocket(false).SafeFireAndForget();
            }

            // Sign the user in and redirect to the home page
            List<Claim> claim =
            [
                new(ClaimTypes.Email, userDetails.Email),
                new(ClaimTypes.NameIdentifier, userDetails.Id.ToString()),
                ..userRole.Roles.Select(r => new Claim(ClaimTypes.Role, $"{(int)r}"))
            ];

            ClaimsIdentity identity = new(claim, "Cookies");
            ClaimsPrincipal userPrincipal = new(identity);
            // The identity carries authentication type "Cookies"; the sign-in uses the default
            // scheme.
            await HttpContext.SignInAsync(userPrincipal);

            return Redirect("/");
        }
        catch (Exception err)
        {
            // Any exception's message becomes the Error query value.
            return Redirect($"/Login?Error={err.Message}");
        }
    }

    [HttpGet("LogOut")]
    public async Task<IActionResult> LogOut([FromServices] IUserDb userDb)
    {
        _sessionVariables.LicenseId = LicenseId.Empty;
        _sessionVariables.UserId = UserId.Empty;
        _sessionVariables.SchoolName = string.Empty;
        _sessionVariables.PageTitle = "Northwind Portal";
        _sessionVariables.JwtToken = string.Empty;
        _sessionVariables.RefreshToken = string.Empty;
        _sessionVariables.IsLoggedIn = false;

        // The websocket is disconnected before the stored credentials are deleted and the user
        // database is disposed.
        IWebSocketConnection webSocket = _serviceProvider.GetRequiredService<IWebSocketConnection>();
        await webSocket.Disconnect();
        SecureCredentials.DeleteData();

        userDb.Disposed();
        await Microsoft.AspNetCore.Authentication.AuthenticationHttpContextExtensions.SignOutAsync(HttpContext);
        return Redirect("/Login");
    }
}
