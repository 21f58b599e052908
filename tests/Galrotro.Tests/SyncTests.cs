/*
 * Integration tests that start a test host, sign a client in, place records in the host's store as
 * if other clients or the server made them, and then run the client's sync, upload, update-check
 * and socket-message code. They check the outcome in the client's local database, its session and
 * the store. Each host is created with await using, so it is disposed even when an assertion
 * fails. Work that arrives over the web socket comes in the background, so those tests poll with
 * Until rather than asserting once.
 */
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Interfaces;
using UIApplicationLayer.Processors;

namespace Galrotro.Tests;

public sealed class SyncTests
{
    [Fact]
    public async Task StartUpSyncFillsTheLocalDatabaseAndMakesTheActiveSessionAndTermCurrent()
    {
        await using var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        var school = host.SchoolLicense;
        // Kept so that the session marked active below can be matched against the signed-in
        // session after the sync.
        var sessionId = SessionId.New();
        // Records that another client of the school made, and the current one of the school's terms (which the server seeds).
        host.Store.Store(school, [new DepartmentModel { Id = DepartmentId.New(), DepartmentName = "Sciences" }]);
        host.Store.Store(school, [new SchoolClassesModel { Id = ClassId.New(), ClassName = "JSS 1" }]);
        host.Store.Store(school, [new SubjectModel { Id = SubjectId.New(), SubjectName = "Mathematics" }]);
        host.Store.Store(school, [new SchoolSessionModel { Id = SessionId.New(), SessionName = "2024/2025" }, new SchoolSessionModel { Id = sessionId, SessionName = "2025/2026", IsSessionActive = true }]);
        // Reads back the school's stored terms so that one can be made active. Indexing terms[1]
        // needs at least two terms, and the later count check compares against this same list.
        var terms = host.Store.Changed<TermModel>(school);
        terms[1].IsActive = true;
        host.Store.Store(school, terms);

        var sync = host.Get<IClientServerSynchronization>();
        // The sync is expected to copy every record type into the local database and to set the
        // session's SessionId and TermId from the active session and term.
        await sync.StartUpSync();

        Assert.Equal(sessionId, session.SessionId);
        Assert.Equal(terms[1].Id, session.TermId);
        Assert.Equal("Sciences", Assert.Single(await host.Get<ILocalDataAccess<DepartmentModel>>().Select(p => true)).DepartmentName);
        Assert.Equal("JSS 1", Assert.Single(await host.Get<ILocalDataAccess<SchoolClassesModel>>().Select(p => true)).ClassName);
        Assert.Equal("Mathematics", Assert.Single(await host.Get<ILocalDataAccess<SubjectModel>>().Select(p => true)).SubjectName);
        // Both sessions arrive, not only the active one.
        Assert.Equal(2, (await host.Get<ILocalDataAccess<SchoolSessionModel>>().Select(p => true)).Count);
        Assert.Equal(terms.Count, (await host.Get<ILocalDataAccess<TermModel>>().Select(p => true)).Count);

        // The new session and term started a second sync of everything; it runs after the first, and this one after it.
        await sync.StartUpSync();
    }

    [Fact]
    public async Task ARoleGivenOnTheServerCountsForTheRestOfTheSameStartUpSync()
    {
        await using var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
        // This client knew none of the roles that the server holds for the administrator, the registration office's among them.
        session.ClearRoles();
        // The registration number arriving locally shows that roles fetched earlier in the same
        // sync already apply to this later step.
        host.Store.Store(host.SchoolLicense, [new RegistrationNumberModel { Id = RegNumberId.New(), ClassIds = [ClassId.New()] }]);

        await host.Get<IClientServerSynchronization>().StartUpSync();

        Assert.Single(await host.Get<ILocalDataAccess<RegistrationNumberModel>>().Select(p => true));
    }

    [Fact]
    public async Task ADepartmentAddedOnOneClientReachesTheServerAndTheOtherClientAndADeletionReachesTheClient()
    {
        await using var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
        var local = host.Get<ILocalDataAccess<DepartmentModel>>();
        // A department this client had, which was deleted on the server while it was away.
        var deleted = host.Store.Store(host.SchoolLicense, [new DepartmentModel { Id = DepartmentId.New(), DepartmentName = "Arts" }]).Single();
        await local.Update(deleted);
        host.Store.RecordDeletion(host.SchoolLicense, ClientServerSyncType.Department, deleted.Id.Value);

        var socket = host.Get<IWebSocketConnection>();
        // The returned task runs for as long as the connection is open. It is awaited only after
        // Disconnect, near the end of the test.
        var connection = socket.ConnectWebSocket();
        // Polls because the deletion arrives over the socket in the background, not as part of any
        // call awaited here.
        await Until(async () => await local.SelectOne(p => p.Id == deleted.Id) is null, "the deletion reaches the client");
        // The start-up sync that the connection began is over after this one: from here on only the web socket brings changes.
        await host.Get<IClientServerSynchronization>().StartUpSync();

        // A separate client with its own local database, disposed when the test ends.
        await using var other = await host.SecondClientAsync();
        var department = new DepartmentModel { Id = DepartmentId.New(), DepartmentName = "Sciences", Date = DateTime.Today };
        var otherLocal = other.GetRequiredService<ILocalDataAccess<DepartmentModel>>();
        await otherLocal.Update(department);
        // Uploading assigns the record a LastModified stamp. The next lines check that the stamp
        // is set, is not default, and is written back to the uploading client.
        await other.GetRequiredService<IClientServerSynchronise>().SynchroniseDepartment();

        var stored = Assert.Single(host.Store.Changed<DepartmentModel>(host.SchoolLicense));
        Assert.Equal(department.Id, stored.Id);
        Assert.NotEqual(default, stored.LastModified);
        Assert.Equal(stored.LastModified, (await otherLocal.SelectOne(p => p.Id == department.Id))!.LastModified);
        // Equal stamps show that the first client received the same record over the socket, not
        // only a record with the same Id.
        await Until(async () => (await local.SelectOne(p => p.Id == department.Id))?.LastModified == stored.LastModified, "the other client receives the department");

        await socket.Disconnect();
        // Awaiting the connection after Disconnect lets the test finish only once the receive loop
        // has ended, and raises any exception that loop threw.
        await connection;
    }

    [Fact]
    public async Task TheUpdateCheckReportsANewerVersionThatTheServerHolds()
    {
        await using var host = await TestHost.StartAsync();
        // A version higher than the client's, so the check finds an update.
        host.ServerSettings["Software:Version"] = "99.0.0.0";
        // An address with nothing to fetch: the program reports the failed download instead of exiting to install.
        host.ServerSettings["Software:DirectUrl"] = $"{host.ServerUrl}/Software/Galrotro.zip";
        var alerts = new List<string>();
        // The recipient is held in a local variable because the messenger keeps only a weak
        // reference to it.
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<AlertDisplayModel>(recipient, (_, alert) => alerts.Add(alert.Message));

        try
        {
            await host.Get<IAppUpdater>().CheckAppUpdate();
        }
        finally
        {
            // Unregistering in finally keeps this handler off the shared Default messenger for
            // later tests, even if the check throws.
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        // Only the first alert is checked. Alerts that follow, such as the failed-download report,
        // are not.
        Assert.Equal("New Version (99.0.0.0) is available. Update will continue in background...", alerts[0]);
    }

    [Fact]
    public void TheSocketCodecReadsAMessageFollowedByTheRestOfTheReceiveBuffer()
    {
        var payload = Functions.SerializeTx(new ClientServerSyncModel { LastModified = DateTimeOffset.UnixEpoch, SyncType = ClientServerSyncType.Department });
        var message = Functions.SerializeTx(new WebsocketTransactionModel { DataType = ClientServerSyncType.UserStartUpSync, SocketByteData = payload });
        // The buffer is message length plus 1000 bytes. Every byte after the message is '{', so
        // the reader must stop at the end of the first message instead of reading the whole
        // buffer.
        var buffer = Enumerable.Repeat((byte)'{', message.Length + 1000).ToArray();
        message.CopyTo(buffer, 0);

        var read = Functions.DeserializeTx<WebsocketTransactionModel>(buffer)!;

        Assert.Equal(ClientServerSyncType.UserStartUpSync, read.DataType);
        Assert.Equal(payload, read.SocketByteData);
        // The nested payload must also survive the round trip intact.
        Assert.Equal(ClientServerSyncType.Department, Functions.DeserializeTx<ClientServerSyncModel>(read.SocketByteData)!.SyncType);
    }

    [Fact]
    public async Task AnUploadRetriedAfterAFailedAnswerAddsNoSecondRecord()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInSessionAsync();
        var local = host.Get<ILocalDataAccess<SubjectModel>>();
        var subject = new SubjectModel { Id = SubjectId.New(), SubjectName = "Chemistry" };
        await local.Update(subject);
        // The first upload reached the server, but its answer did not reach the client: the record is still not sent.
        await host.Get<IHttpClientService>().HttpClientQuery<List<SubjectModel>>(
            new DataQueryModel<List<SubjectModel>> { TypeEnum = QueryTypeEnum.InsertUpdateOrDelete, Data = [subject] }, "Subject", "Synchronise", CancellationToken.None);

        // The retry sends a record the server already holds with the same Id. It must update that
        // record rather than add a second one, and the stamp must be written back locally.
        await host.Get<IClientServerSynchronise>().SynchroniseSubject();

        var stored = Assert.Single(host.Store.Changed<SubjectModel>(host.SchoolLicense));
        Assert.Equal(subject.Id, stored.Id);
        Assert.Equal(stored.LastModified, Assert.Single(await local.Select(p => true)).LastModified);
    }

    [Fact]
    public async Task ChangedSinceReturnsOnlyTheRecordsStampedAfterTheGivenTime()
    {
        await using var host = await TestHost.StartAsync();
        await host.SignedInSessionAsync();
        // Each Store call stamps its record, so the second record's LastModified is later than the
        // first's.
        var first = host.Store.Store(host.SchoolLicense, [new ClassArmsModel { Id = ClassArmId.New(), Name = "A" }]).Single();
        var second = host.Store.Store(host.SchoolLicense, [new ClassArmsModel { Id = ClassArmId.New(), Name = "B" }]).Single();

        // Asking for changes since the first record's stamp must exclude the first record itself
        // and return only the second.
        var changed = await host.Get<IHttpClientService>().HttpClientQuery<List<ClassArmsModel>>(
            new DataQueryModel<List<ClassArmsModel>> { TypeEnum = QueryTypeEnum.GetAllSinceLastUpdated, LastModified = first.LastModified }, "Class", "SyncClassArm", CancellationToken.None);

        Assert.Equal(second.Id, Assert.Single(changed!).Id);
    }

    /// <summary>
    /// Checks the condition before any delay, then polls every 50 ms for up to 20 seconds. The test
    /// fails with a message naming what it was waiting for if the condition is still false after
    /// the deadline.
    /// </summary>
    private static async Task Until(Func<Task<bool>> condition, string what)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < deadline, $"Timed out waiting until {what}.");
            await Task.Delay(50);
        }
    }
}
