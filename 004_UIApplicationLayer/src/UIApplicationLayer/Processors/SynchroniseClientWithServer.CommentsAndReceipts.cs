/*
 * Pushes local data to the server in small batches and reconciles the local stores with the
 * replies. SyncPrincipalTeachersComment downloads the server's comment list and re-sends, in
 * batches of 30, the comments that are new or whose timestamps differ. It stores what the server
 * returns and removes local comments the server no longer lists. SyncSchoolFeeReceipt uploads
 * pending temporary receipts in batches of 10 and deletes each one the server acknowledges. Both
 * retry a batch up to five times while the reply is null.
 */
using CommonLibrary;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.Models;
using UIApplicationLayer.Processors.Extensions;

namespace UIApplicationLayer.Processors;

public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    public async Task SyncPrincipalTeachersComment()
    {
        CancellationToken cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
        // A default LastModified asks for everything since the earliest time, and the reply is
        // then used as the full server list. A null reply leaves local data untouched.
        var get = await _httpClient.HttpClientQuery<List<PrincipalTeachersCommentModel>>(new DataQueryModel<List<PrincipalTeachersCommentModel>>()
        {
            TypeEnum = QueryTypeEnum.GetAllSinceLastUpdated,
            LastModified = default!
        },
        "School",
       "AutoComment"
        , cancellationToken);
        if (get is not null)
        {
            if (get.Count == 0)
            {
                // An empty server list means no comments exist remotely, so every local copy is
                // dropped.
                await _autoCommentDb.FlushCollection();
            }
            else
            {
                var excludeProperties = Functions.GetIncludes<PrincipalTeachersCommentModel>(p => p.Id, p => p.LastModified);
                // At most 5000 local comments are read, so records beyond that are neither
                // compared nor checked for deletion.
                var localData = await _autoCommentDb.Include(p => p.Id != AutoCommentId.Empty, excludeProperties, 0, 5000);
                List<PrincipalTeachersCommentModel> changedComments = [];
                // A server comment counts as changed when no local comment has its Id, or when its
                // LastModified does not compare equal to the local one.
                changedComments.AddRange(from d in get.Select(g => new { g = g, check = localData?.FirstOrDefault(p => p.Id == g.Id) }).Where(d => d.check is null || !d.g.LastModified.CompareDateTimeOffset(d.check.LastModified))
                         select d.g);
                if (changedComments.Count > 0)
                {
                    var sentCount = 0;
                    do
                    {
                        try
                        {
                            var take = changedComments.Count - sentCount;
                            int maxRequest = 30;

                            int requestLength = take > maxRequest ? maxRequest : take;

                            List<PrincipalTeachersCommentModel> commentBatch = changedComments.GetRange(sentCount, requestLength).ToList();
                            if (commentBatch.Count > 0)
                            {
                                int connection = 1;
                                // Up to five attempts are made, each with its own 120-second
                                // token. A non-null reply is written locally and ends the retries,
                                // while five null replies abandon the batch.
                                while (true)
                                {
                                    cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                                    var result = await _httpClient.HttpClientQuery<List<PrincipalTeachersCommentModel>>(new DataQueryModel<List<PrincipalTeachersCommentModel>>()
                                    {
                                        TypeEnum = QueryTypeEnum.InsertUpdateOrDelete,
                                        Data = commentBatch
                                    }, "School", "AutoComment", cancellationToken);
                                    if (result is not null)
                                    {
                                        foreach (var item in result)
                                        {
                                            await _autoCommentDb.Update(item);
                                        }
                                        break;
                                    }
                                    if (connection == 5)
                                    {
                                        break;
                                    }
                                    connection++;
                                }
                            }
                            // The cursor moves by the batch size even after an exception, so a
                            // failing batch is skipped. With 45 changes, batches start at 0 and
                            // 30, then 60 exceeds 45 and the loop ends. With exactly 60, a third
                            // pass finds an empty range.
                            sentCount += 30;
                        }
                        catch (Exception e)
                        {
                            sentCount += 30;
                        }
                    } while (changedComments.Count >= sentCount);
                }


                // Local comments missing from the server list are deleted, except those whose
                // LastModified is still default.
                var deleted = localData.Select(item => new { item = item, check = get.FirstOrDefault(p => p.Id == item.Id) }).Where(d => d.check is null && d.item.LastModified != default).Select(d => d.item);

                foreach (var item in deleted)
                {
                    await _autoCommentDb.Delete(p => p.Id == item.Id);
                }

            }
        }
    }

    public async Task SyncSchoolFeeReceipt()
    {
        // Runs only when the session roles include IsSchoolFeesGroup.
        if (!_sessionVariables.Roles().All(p => p != ApplicationRoles.Roles.IsSchoolFeesGroup))
        {
            // Receipts whose LastModified is default count as pending; at most 5000 are read.
            var data = await _tempSchoolFeeReceiptDb.Select(p => p.LastModified == default,
                   0, 5000);
            if (data.Count > 0)
            {
                var dataCount = 0;
                do
                {
                    // One token covers every retry of a batch, so all five attempts share the same
                    // 120 seconds.
                    var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                    int connection = 1;
                    try
                    {
                        var take = data.Count - dataCount;
                        if (take > 0)
                        {
                            var uploadData = data.GetRange(dataCount, take > 10 ? 10 : take);
                            if (uploadData.Count > 0)
                            {
                                while (true)
                                {
                                    var result = await _httpClient.HttpClientQuery<List<PaymentReceiptDto>>(new DataQueryModel<List<PaymentReceiptDto>>()
                                    {
                                        TypeEnum = QueryTypeEnum.Insert,
                                        Data = uploadData
                                    }, "SchoolFees", "SyncFeeReceipt", cancellationToken);
                                    if (result is not null)
                                    {
                                        foreach (var s in result)
                                        {
                                            // Only receipts the server returns are removed; the
                                            // rest stay pending for a later run.
                                            await _tempSchoolFeeReceiptDb.Delete(p => p.Id == s.Id);
                                        }
                                        break;
                                    }

                                    if (connection == 5)
                                    {
                                        break;
                                    }
                                    connection++;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // There is no catch, so an exception advances the cursor here and then
                        // leaves the method, abandoning the later batches. With 25 receipts,
                        // batches start at 0, 10 and 20, with sizes 10, 10 and 5.
                        dataCount += 10;
                    }
                } while (data.Count >= dataCount);
            }
        }
    }

}
