/*
 * Brings locally stored registration numbers and school sessions in line with the server. Each
 * method fetches a list over HTTP with a 60-second timeout, writes server records through the
 * local store's Update, then deletes local records whose Id the server did not return.
 * Registration numbers sync only for registration-office users and only touch the current license.
 * Session sync can also switch the stored active session and then call ClearAndReSync.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;

namespace UIApplicationLayer.Processors;

public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    #region SynchroniseRegistrationNumber
    public async Task SynchroniseRegistrationNumber()
    {
        // Users without the registration-office role skip the sync, leaving local registration
        // numbers untouched.
        if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.RegistrationOffice))
        {
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var cancellationToken = cancellationTokenSource.Token;

            var regs = await _httpClient.HttpClientQueryGet<List<RegistrationNumberModel>>("0/100", "School", "QueryRegNumber", cancellationToken);
            // A null result leaves the local store unchanged; no updates or deletions run.
            if (regs is not null)
            {
                foreach (var cls in regs)
                {
                    await _regDb.Update(cls,nameof(SynchroniseRegistrationNumber));
                }
                var loc = await _regDb.Select(p=>p.LicenseId == _sessionVariables.LicenseId);
                
                // Only records of the current LicenseId are compared, so other licenses' rows
                // stay. Example: local Ids {1,2,3}, server {1,3}, so 2 is deleted.
                var locCls =loc.Where(p => regs.All(cls => cls.Id != p.Id)).ToList();
                if (locCls.Count > 0)
                {
                    foreach (var cls in locCls)
                        await _regDb.Delete(p=>p.Id == cls.Id,nameof(SynchroniseRegistrationNumber));
                }
                
            }
        }
    }
    #endregion

    #region SynchroniseSessions
    /// <summary>
    /// Synchronises <see cref="SchoolSessionModel"></see> data from the server and updates local data, based on the user
    /// preferences set in <see cref="UserLocalData"></see> class.
    /// </summary>
    /// <returns>A <see cref="Task"></see></returns>
    public async Task SynchroniseSession()
    {
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        var cancellationToken = cancellationTokenSource.Token;

        var sessions = await _httpClient.HttpClientQueryGet<List<SchoolSessionModel>>("", "Session", "Query", cancellationToken);
        if (sessions is not null)
        {
            // With more than one active session on the server, the local session collection is
            // emptied instead of synced, and no active session is chosen.
            if (sessions.Count(p => p.IsSessionActive) > 1)
            {
                await _sessionDb.FlushCollection();
            }
            else
            {
                var selectResult = await _sessionDb.Select(p=>p.Id != SessionId.Empty);
                var lsSync = selectResult.ToList();
                var sessionChange = false;
                
                foreach (var session in sessions)
                {
                    var local = lsSync.FirstOrDefault(p => p.Id == session.Id);
                    // A server session is written only when it is missing locally or
                    // CompareDateTimeOffset reports its LastModified as different.
                    if (local is null || !CompareDateTimeOffset(session.LastModified, local.LastModified))
                        await _sessionDb.Update(session,nameof(SynchroniseSession));
                    
                    
                    if (session.IsSessionActive && _sessionVariables.SessionId != session.Id)
                        sessionChange = true;
                }
               
                foreach (var local in lsSync.Where(local => sessions.All(p=>p.Id != local.Id)))
                    await _sessionDb.Delete(p=>p.Id == local.Id,nameof(SynchroniseSession));

                if (sessionChange)
                {
                    // Past the check above, at most one server session is active, so this picks
                    // the one that set sessionChange.
                    var cls = sessions.FirstOrDefault(p => p.IsSessionActive);
                    if(cls is not null)
                    {
                        _sessionVariables.SessionId = cls.Id;
                        await ClearAndReSync();
                    }
                }
            }
        }
    }
    #endregion
}
