/*
 * Restores a logged-in session at start-up from stored credentials and local data stores. It
 * follows a chain: stored credentials lead to a staff record, then its license, then that user's
 * role record. If any link is missing, the method stops, and the session keeps whatever was set so
 * far. When every link is found, it fills UserLocalData, broadcasts a page title, and starts the
 * websocket connection without awaiting it. For most users it also loads the active session and
 * term. Any exception is swallowed, so start-up continues with whatever state was set before the
 * failure.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors;
using Functions = CommonLibrary.Processor.Functions;

namespace Galrotro.Desktop.Processors;

public class ApplicationStartUp(
    UserLocalData sessionVariables,
    IServiceProvider serviceProvider)
{
    public async Task LoadStartUp()
    {
        try
        {
            var decrypt = SecureCredentials.GetData();

            if (decrypt != null)
            {
                // These services are resolved only when stored credentials exist, so nothing is
                // fetched for a user who has not logged in.
                var localStaffData = serviceProvider.GetRequiredService<ILocalDataAccess<StaffModel>>();
                var localLicenseData = serviceProvider.GetRequiredService<ILocalDataAccess<LicenseModel>>();
                var localRoleData = serviceProvider.GetRequiredService<ILocalDataAccess<UserRolesModel>>();
                var localTermData = serviceProvider.GetRequiredService<ILocalDataAccess<TermModel>>();
                var localSessionData = serviceProvider.GetRequiredService<ILocalDataAccess<SchoolSessionModel>>();

                var user = await localStaffData.SelectOne(p =>
                    p.Id == decrypt.UserId);

                if (user != null)
                {
                    // This is set before the license lookup, so it persists even when the later
                    // lookups fail and the user is not marked logged in.
                    sessionVariables.IsDefaultPassword = user.IsPasswordReset;

                    var licence = await localLicenseData.SelectOne(p =>
                        p.Id == user.LicenseId);

                    if (licence != null)
                    {
                        // The role record for the user must exist, and its Roles become the
                        // session's roles.
                        var lastSynchroniseDateTime =
                            await localRoleData.SelectOne(p =>
                                p.UserId == user.Id);

                        if (lastSynchroniseDateTime != null)
                        {
                            // A blank stored theme leaves the current theme unchanged.
                            if (!string.IsNullOrWhiteSpace(decrypt.CurrentTheme))
                            {
                                sessionVariables.CurrentTheme = decrypt.CurrentTheme;
                            }

                            // Clearing first stops roles from an earlier session from mixing with
                            // the ones loaded here.
                            sessionVariables.ClearRoles();

                            sessionVariables.Roles(lastSynchroniseDateTime.Roles);

                            sessionVariables.LicenseId = licence!.Id;
                            sessionVariables.UserId = user!.Id;
                            sessionVariables.AdminId = licence.AdminId;
                            sessionVariables.SchoolName = licence.SchoolName;
                            sessionVariables.IsLoggedIn = true;

                            //Modify Page Title 

                            WeakReferenceMessenger.Default.Send(new PageTitleModel
                                { Title = $"{sessionVariables.SchoolName} - School Management" });

                            var synchroniseService =
                                serviceProvider.GetRequiredService<IWebSocketConnection>();

                            // The connection task is not awaited. SafeFireAndForget lets it run in
                            // the background while start-up continues.
                            var syncLog = synchroniseService.ConnectWebSocket(false);

                            syncLog.SafeFireAndForget();

                            // For a user with this DbName, the active session and term are not
                            // loaded, and SessionId and TermId keep their previous values.
                            if (user.DbName != "Exam__Administrator")
                            {
                                var activeSession = await localSessionData.SelectOne(p => p.IsSessionActive == true);
                                var activeTerm = await localTermData.SelectOne(p => p.IsActive == true);

                                var synchroniseData =
                                    serviceProvider.GetRequiredService<IClientServerSynchronization>();

                                // The synchronisation is not awaited. This start-up therefore
                                // still records an empty SessionId, even if the sync later fetches
                                // a session.
                                if (activeSession == null)
                                {
                                    synchroniseData.SynchroniseSession().SafeFireAndForget();
                                }

                                if (activeTerm == null)
                                {
                                    synchroniseData.SynchroniseTerm().SafeFireAndForget();
                                }

                                // A missing active session or term falls back to the Empty id
                                // instead of null.
                                sessionVariables.SessionId = activeSession?.Id ?? SessionId.Empty;
                                sessionVariables.TermId = activeTerm?.Id ?? TermId.Empty;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
