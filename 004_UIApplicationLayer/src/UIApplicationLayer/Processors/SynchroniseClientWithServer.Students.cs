/*
 * Synchronises students in two directions, depending on the session's roles. Data-entry and
 * manager roles push students captured locally but never stamped with a LastModified value to the
 * server's SyncStudent endpoint in batches of ten, and remove each accepted batch from the
 * temporary store. School and machine-manager roles pull the server's student list and reconcile
 * the local student details store for the current licence against it. They send new or changed
 * records back through an Update query in batches of ten, save what the server returns, and delete
 * local rows the server no longer lists. A user holding roles from both groups runs both phases in
 * one call.
 */
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using System.Collections.Generic;
using UIApplicationLayer.Processors.Extensions;


namespace UIApplicationLayer.Processors;

/// <summary>
/// Class responsible for the synchronisation of client data with the server.
/// Handles both outgoing (Capture) and incoming (Apply) synchronisation operations.
/// </summary>
public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    
    public async Task SynchroniseStudents()
    {
        if (_sessionVariables.Roles().Any(p => p == Roles.SchoolDataEntryOperator || p == Roles.SchoolManager))
        {
            // A LastModified still at its default marks a record that has not been sent yet; 0 and
            // 5000 are passed straight to Select.
            var capture = await _tempStudentDb.Select(p => p.LastModified == default, 0, 5000);

            if (capture.Count > 0)
            {

                // The loop has no condition and ends only at the break checks below, or when an
                // exception escapes, because there is no catch and the finally block only advances
                // i.
                for (var i = 0; ; )
                {
                    try
                    {
                        // One 120-second token is created per batch and reused for every retry, so
                        // all five attempts share a single time budget.
                        var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                        var count = 1;

                        if (capture.Count - i <= 0)
                            break;

                        // The batch size is the smaller of 10 and what remains: 23 pending records
                        // give batches 0–9, 10–19 and 20–22.
                        var progress = (capture.Count - i) > 10 ? 10 : (capture.Count - i);
                        List<AddStudentDto> captures = capture.GetRange(i, progress);

                        if (captures.Count <= 0)
                            break;

                        List<AddStudentDto>? responsePost;

                        // Repeats while the response is null, giving at most five attempts as
                        // count runs from 1 to 5.
                        while (true)
                        {
                            responsePost = await _httpClient.HttpClientQuery<List<AddStudentDto>>(new DataQueryModel<List<AddStudentDto>>() { TypeEnum = QueryTypeEnum.Create, Data = captures }, "Student", "SyncStudent",
                              cancellationToken);

                            if (responsePost != null || count == 5)
                                break;

                            count++;
                        }

                        if (responsePost == null)
                        {
                            i += 10;
                        }
                        else
                        {
                            // Sent records are removed from the temporary store only after a
                            // non-null response, so records from a failed batch stay there for a
                            // later run.
                            foreach (var item in captures)
                            {
                                _ = await _tempStudentDb.Delete(p => p.Id == item.Id);
                            }
                        }
                    }
                    finally
                    {
                        // Advances to the next batch after a success, and also when an exception
                        // leaves the loop.
                        i += 10;
                    }
                }
            }
        }


        if (_sessionVariables.Roles().Any(p => p == Roles.School || p == Roles.SchoolMachineManager))
        {
            var serverUniqueModel = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
            var response = await _httpClient.HttpClientQuery<List<StudentDetailsModel>>(new DataQueryModel<List<StudentDetailsModel>>() { TypeEnum = QueryTypeEnum.GetAll, LastModified = default }, "Student", "Sync",
             serverUniqueModel);

                var serverData = response;

                if (serverData != null)
                {
                    // An empty server list clears the whole local collection.
                    if (serverData.Count == 0)
                        await _studentDetailsModelDb.FlushCollection();
                    else
                    {
                        var includes = Functions.GetIncludes<StudentDetailsModel>([p => p.Id, p => p.LastModified]);
                        // Local rows for the session's licence are read with includes built from
                        // Id and LastModified, the only fields the comparison below uses.
                        var local = await _studentDetailsModelDb.Include(p => p.LicenseId == _sessionVariables.LicenseId, includes, 0, 5000);


                        // Keeps server records that have no local row with the same Id, or whose
                        // LastModified the CompareDateTimeOffset extension reports as differing
                        // from the local one.
                        var linkedTogether = serverData
                       .Select(g => new { g, check = local.FirstOrDefault(s => s.Id == g.Id) })
                       .Where(d => d.check == null || d.g.LastModified.CompareDateTimeOffset(d.check.LastModified) == false).ToList();
                        List<StudentDetailsModel> res = linkedTogether.Select(d => d.g).ToList();

                    if (res.Count > 0)
                    {
                        // The condition also stops the loop once i passes the end: with 23
                        // records, i takes the values 0, 10 and 20, and then 30 ends it.
                        for (var i = 0; res.Count >= i; )
                        {
                            try
                            {
                                var remaining = res.Count - i;
                                var count = 1;

                                if (remaining <= 0)
                                    break;

                                var progress = remaining > 10 ? 10 : remaining;
                                List<StudentDetailsModel> serverData2 = res.GetRange(i, progress);

                                if (serverData2.Count > 0)
                                {
                                    List<StudentDetailsModel>? serverData1;

                                    while (true)
                                    {
                                        // Unlike the upload phase, each attempt here gets its own
                                        // fresh 120-second token.
                                        var serverUniqueModel2 = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                                        var response1 = await _httpClient.HttpClientQuery<List<StudentDetailsModel>>(new DataQueryModel<List<StudentDetailsModel>>() { TypeEnum = QueryTypeEnum.Update, Data = serverData2 }, "Student", "Sync",
                                            serverUniqueModel2);

                                        serverData1 = response1;

                                        if (serverData1 != null || count == 5)
                                            break;

                                        count++;
                                    }

                                    if (serverData1 == null)
                                    {
                                        i += 10;
                                        continue;
                                    }

                                    // Returned records whose LastModified is still default are not
                                    // written locally.
                                    foreach (var update in serverData1.Where(p => p.LastModified != default))
                                    {
                                        _ = await _studentDetailsModelDb.Update(update, nameof(SynchroniseStudents));
                                    }

                                    i += 10;
                                }
                            }
                            catch (Exception)
                            {
                                // An exception in one batch is swallowed, and the loop moves on by
                                // ten so the remaining batches still run.
                                i += 10;
                            }
                        }

                        // Compares against the full server list, not just the changed subset.
                        // Local rows with no matching server Id are deleted unless their
                        // LastModified is default. The query is evaluated lazily during the
                        // foreach below.
                        var new_server_data = local
                            .Select(studentDetailsModel => new { studentDetailsModel, check = serverData.FirstOrDefault(s => s.Id == studentDetailsModel.Id) })
                            .Where(d => d.check == null && d.studentDetailsModel.LastModified != default)
                            .Select(d => d.studentDetailsModel);

                        foreach (var s in new_server_data)
                        {
                            _ = await _studentDetailsModelDb.Delete(p => p.Id == s.Id);
                        }
                    }
                }
            }
        }
    }
}
