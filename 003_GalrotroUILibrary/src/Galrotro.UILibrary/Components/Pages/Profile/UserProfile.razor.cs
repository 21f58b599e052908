/*
 * Loads the signed-in staff record when the page initialises and lets the user set a new password.
 * SetPassword checks the two entries and shows the loader while it posts to the User/SetPassword
 * route. A failure is reported in an alert. On success it clears IsPasswordReset locally, marks
 * the session as off the default password and reloads the app from the root.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace Galrotro.UILibrary.Components.Pages.Profile;

/// <summary>
/// The signed-in user and a new password of their own; SecureLayout sends a user still on the server's default password here.
/// </summary>
[Authorize]
[Route("/Pages/Profile")]
public partial class UserProfile
{
    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;
    [Inject] private IHttpClientService HttpClient { get; set; } = default!;
    [Inject] private UserLocalData SessionVariables { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    private StaffModel? _user;
    private string _password = string.Empty;
    private string _confirm = string.Empty;

    protected override async Task OnInitializedAsync()
        => _user = await StaffDb.SelectOne(p => p.Id == SessionVariables.UserId);

    private async Task SetPassword()
    {
        // Empty or whitespace-only entries and mismatched entries are rejected before any server
        // call is made.
        if (string.IsNullOrWhiteSpace(_password) || _password != _confirm)
        {
            WeakReferenceMessenger.Default.Send(new AlertModalModel { Title = "Password", Message = "The passwords are empty or do not match", OkText = "Ok" });
            return;
        }

        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = true });
        // Only Password is filled in on the StaffModel sent. The call is cancelled after one
        // minute.
        var response = await HttpClient.HttpClientQuery<QueryMessage>(new StaffModel { Password = _password }, "User", "SetPassword", new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token);
        // The loader is hidden before the result is checked, so it also closes when the call
        // fails.
        WeakReferenceMessenger.Default.Send(new ShowLoaderModel { ShowLoader = false });

        // A null response counts as a failure, and the alert then falls back to a connection
        // message.
        if (response?.StatusCode != QueryMessage.Status.Success)
        {
            WeakReferenceMessenger.Default.Send(new AlertDisplayModel
            { AllowClose = false, AlertStyle = AlertStyle.Warning, Variant = Variant.Filled, Message = response?.Message ?? "Error connecting to server" });
            return;
        }

        // The with expression builds a changed copy for the update. The local record is updated
        // only if it was found at load time.
        if (_user is not null)
            await StaffDb.Update(_user with { IsPasswordReset = false });
        SessionVariables.IsDefaultPassword = false;
        // The layout and its menu are built again for a user no longer on the default password.
        NavManager.NavigateTo("/", forceLoad: true);
    }
}
