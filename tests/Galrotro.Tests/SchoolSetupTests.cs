/*
 * Covers school setup, through the department, class, arm and session dialogs and through direct
 * server calls on IHttpClientService. It checks both the server's ServerStore and the local data
 * after each synchronisation. SignedInAsync starts and signs in a host. This file's Eventually
 * takes an asynchronous probe and polls it every 100 ms for up to 15 seconds. Where a test calls
 * the server directly, local assertions only hold after the matching Synchronise call. The last
 * test connects a web socket so a server-side delete can reach an open list, then disconnects and
 * awaits the connection before the host is disposed.
 */
using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Class;
using Galrotro.UILibrary.Components.Pages.ClassArm;
using Galrotro.UILibrary.Components.Pages.Department;
using Galrotro.UILibrary.Components.Pages.Session;
using Bunit.TestDoubles;
using GalrotroServer;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;
using Galrotro.UILibrary.Components.Menu;

namespace Galrotro.Tests;

public class SchoolSetupTests
{
    private static async Task<TestHost> SignedInAsync()
    {
        var host = await TestHost.StartAsync();
        // The signed-in session is not needed by callers, so only the host is returned, for the
        // caller to dispose.
        await host.SignedInSessionAsync();
        return host;
    }

    private static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : class
    {
        var until = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            // The probe is awaited on every pass, so a probe that reads the database is retried
            // until it yields a non-null value or the deadline passes.
            if (await probe() is { } found)
                return found;
            if (DateTime.UtcNow > until)
                throw new TimeoutException("The record did not arrive");
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task ADepartmentWithoutANameIsRefusedAndANamedOneReachesTheServer()
    {
        await using var host = await SignedInAsync();
        using var ui = new PageContext(host);
        var departments = host.Get<ILocalDataAccess<DepartmentModel>>();

        var dialog = ui.Render<AddModifyDepartmentDialog>(p => p.Add(d => d.Id, DepartmentId.Empty));
        // Only the second input, the description, is filled, so saving must refuse the missing
        // name with an alert and store nothing locally.
        dialog.FindAll("input")[1].Change("Sciences and Technology");
        dialog.Find("button").Click();
        Assert.Contains("Department name cannot be empty", ui.Alerts);
        Assert.Equal(0, await departments.SearchCount());

        dialog.FindAll("input")[0].Change("Sciences");
        dialog.Find("button").Click();

        // The local record and the server copy are awaited separately, because the save reaches
        // the server asynchronously.
        var local = await Eventually(async () => (await departments.Select(p => p.LicenseId == host.SchoolLicense)).SingleOrDefault());
        var stored = await Eventually(() => Task.FromResult(host.Server.Services.GetRequiredService<ServerStore>().Changed<DepartmentModel>(host.SchoolLicense).FirstOrDefault()));
        Assert.Equal("Sciences", stored.DepartmentName);
        // The server copy must carry a real LastModified value, not the default.
        Assert.NotEqual(default, stored.LastModified);
    }

    [Fact]
    public async Task SessionsAreCreatedModifiedActivatedAndDeletedAndATermBecomesCurrent()
    {
        await using var host = await SignedInAsync();
        var server = host.Get<IHttpClientService>();
        var sync = host.Get<IClientServerSynchronization>();
        var sessions = host.Get<ILocalDataAccess<SchoolSessionModel>>();
        var session = host.Get<UserLocalData>();

        // Both sessions share the same dates; only their names differ.
        foreach (var name in new[] { "2025/2026", "2026/2027" })
            Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientQuery<QueryMessage>(new SchoolSessionModel { SessionName = name, SessionStart = new DateOnly(2025, 9, 8), SessionEnd = new DateOnly(2026, 7, 24) }, "Session", "Create", CancellationToken.None)).StatusCode);
        // Creating sessions on the server does not change local data; SynchroniseSession brings
        // both of them down.
        await sync.SynchroniseSession();
        var created = await sessions.Select(p => p.LicenseId == host.SchoolLicense);
        Assert.Equal(["2025/2026", "2026/2027"], created.Select(p => p.SessionName).Order());

        var first = created.Single(p => p.SessionName == "2025/2026");
        var second = created.Single(p => p.SessionName == "2026/2027");
        await server.HttpClientQuery<QueryMessage>(first with { SessionName = "2025/26" }, "Session", "Modify", CancellationToken.None);
        // Second is activated and then first, after which only first is active, so activation
        // moves from one session to the other rather than adding to it.
        await server.HttpClientQueryGet<QueryMessage>($"{second.Id}", "Session", "Activate", CancellationToken.None);
        await server.HttpClientQueryGet<QueryMessage>($"{first.Id}", "Session", "Activate", CancellationToken.None);
        await sync.SynchroniseSession();

        var local = await sessions.Select(p => p.LicenseId == host.SchoolLicense);
        Assert.Equal(first.Id, Assert.Single(local, p => p.IsSessionActive).Id);
        Assert.Equal("2025/26", local.Single(p => p.Id == first.Id).SessionName);
        // The sync also makes the active session the current SessionId held in UserLocalData.
        Assert.Equal(first.Id, session.SessionId);

        // The current session can't be deleted: the server refuses and the local record stays.
        var refused = await server.HttpClientDelete<QueryMessage, SessionId>(first.Id, "Session", "Delete", CancellationToken.None);
        Assert.NotEqual(QueryMessage.Status.Success, refused.StatusCode);
        // The inactive second session can be deleted, and the next sync removes it locally,
        // leaving only first.
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientDelete<QueryMessage, SessionId>(second.Id, "Session", "Delete", CancellationToken.None)).StatusCode);
        await sync.SynchroniseSession();
        Assert.Equal(first.Id, Assert.Single(await sessions.Select(p => p.LicenseId == host.SchoolLicense)).Id);

        await sync.SynchroniseTerm();
        // A term named First Term is expected to exist for the session without this test creating
        // one.
        var firstTerm = (await host.Get<ILocalDataAccess<TermModel>>().Select(p => p.TermName == "First Term")).Single();
        await server.HttpClientQueryGet<QueryMessage>($"{firstTerm.Id}", "Term", "Activate", CancellationToken.None);
        await sync.SynchroniseTerm();
        // Activating that term on the server and syncing makes it the current TermId.
        Assert.Equal(firstTerm.Id, session.TermId);

        using var ui = new PageContext(host);
        var menu = ui.Render<SideBarMenu>();
        menu.WaitForAssertion(() => Assert.Contains("Inventory and Sales", menu.Markup));
        Assert.DoesNotContain(ui.Alerts, p => p.StartsWith("Kindly"));
    }

    [Fact]
    public async Task AClassWithArmsAndAnArmOfItAreAddedThroughTheirDialogsAndReachTheServer()
    {
        await using var host = await SignedInAsync();
        using var ui = new PageContext(host);

        var classDialog = ui.Render<AddModifyClassDialog>(p => p.Add(d => d.Id, ClassId.Empty));
        // WaitForElement returns the input, so the name is typed as soon as the dialog has
        // rendered.
        classDialog.WaitForElement("input[placeholder='Enter Class name']").Change("SS 1");
        classDialog.Find(".rz-dropdown").Click();
        // The class type item's text is the enum member name, SeniorSecondary.
        classDialog.FindAll("li.rz-dropdown-item").First(li => li.TextContent == "SeniorSecondary").Click();
        // The switch turns HasArm on, which is checked as true below.
        classDialog.Find(".rz-switch").Click();
        classDialog.FindAll("button").Last().Click();
        var cls = await Eventually(() => Task.FromResult(host.Store.Changed<SchoolClassesModel>(host.SchoolLicense).SingleOrDefault()));
        Assert.Equal(("SS 1", SchoolClassesModel.ClassTypeEnum.SeniorSecondary, true), (cls.ClassName, cls.ClassType, cls.HasArm));

        var armDialog = ui.Render<AddModifyClassArmDialog>(p => p.Add(d => d.Id, ClassArmId.Empty));
        armDialog.WaitForElement("input[placeholder='Enter Class Arm name']").Change("Gold");
        armDialog.Find(".rz-dropdown").Click();
        // The arm dialog offers the class just created, so the arm must come back tied to cls.Id.
        armDialog.FindAll("li.rz-dropdown-item").First(li => li.TextContent == "SS 1").Click();
        armDialog.FindAll("button").Last().Click();
        var arm = await Eventually(() => Task.FromResult(host.Store.Changed<ClassArmsModel>(host.SchoolLicense).SingleOrDefault()));
        Assert.Equal(("Gold", cls.Id), (arm.Name, arm.ClassId));
    }

    [Fact]
    public async Task SchoolDetailsWithALogoAndTheSettingsComeBackFromTheServer()
    {
        await using var host = await SignedInAsync();
        var server = host.Get<IHttpClientService>();
        var sync = host.Get<IClientServerSynchronise>();
        var logo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        // The email and phone slots are sent as arrays of three, mostly empty. After the sync, the
        // local record is expected to hold only the one non-empty email.
        var details = await server.HttpClientQuery<QueryMessage>(new SchoolDetailsDto
        {
            Id = 1, Name = "Galrotro College", Address = "12 Marina Road", Emails = ["office@galrotro.school", "", ""], Phones = ["", "", ""],
            LogoUploads = [new LogoUpload { Extension = ".png", Logo = logo, RandomId = Guid.NewGuid() }]
        }, "School", "UpdateSchoolDetails", CancellationToken.None);
        Assert.Equal(QueryMessage.Status.Success, details.StatusCode);
        await sync.SynchroniseSchoolDetails();

        var local = Assert.Single(await host.Get<ILocalDataAccess<SchoolDetailsModel>>().Select(p => true));
        Assert.Equal(("Galrotro College", "12 Marina Road", "office@galrotro.school"), (local.Name, local.Address, Assert.Single(local.Emails)));
        using var browser = new HttpClient();
        // The logo is expected to come back byte for byte from the DirectUrl the sync stored
        // locally.
        Assert.Equal(logo, await browser.GetByteArrayAsync(Assert.Single(local.Logos).DirectUrl));

        // As the Settings page does when the settings are not held locally yet.
        await host.Get<IClientServerSynchronization>().SynchroniseSchoolSettings();
        // The null-forgiving operator relies on the first sync having created a settings row for
        // the licence.
        var settings = (await host.Get<ILocalDataAccess<SchoolSettingsModel>>().SelectOne(p => p.LicenseId == host.SchoolLicense))!;
        settings.MaximumCaPerTerm = 4;
        settings.PrincipalSignature = logo;
        // The edited settings are only sent to the server and never saved locally, so the values
        // read after the second sync are the server's.
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientQuery<QueryMessage>(settings, "School", "UpdateSettings", CancellationToken.None)).StatusCode);
        await host.Get<IClientServerSynchronization>().SynchroniseSchoolSettings();
        var saved = (await host.Get<ILocalDataAccess<SchoolSettingsModel>>().SelectOne(p => p.LicenseId == host.SchoolLicense))!;
        Assert.Equal(4, saved.MaximumCaPerTerm);
        Assert.Equal(logo, saved.PrincipalSignature);
    }

    [Fact]
    public async Task ASaveWithAStaleSessionsPageRegisteredUpdatesInPlaceWithoutNavigating()
    {
        await using var host = await SignedInAsync();
        // This context renders the sessions page and is then disposed. Its navigation manager is
        // kept to prove that the later save never navigates it.
        var stale = new PageContext(host);
        stale.Render<SchoolSession>();
        var staleNavigation = stale.Services.GetRequiredService<BunitNavigationManager>();
        stale.Dispose();

        using var ui = new PageContext(host);
        var sessions = ui.Render<SchoolSession>();
        var dialog = ui.Render<AddModifyDepartmentDialog>(p => p.Add(d => d.Id, DepartmentId.Empty));
        dialog.FindAll("input")[0].Change("Arts");
        dialog.FindAll("input")[1].Change("Arts and Humanities");
        dialog.Find("button").Click();

        await Eventually(() => Task.FromResult(host.Store.Changed<DepartmentModel>(host.SchoolLicense).FirstOrDefault()));
        Assert.Empty(staleNavigation.History);
        Assert.Empty(ui.Services.GetRequiredService<BunitNavigationManager>().History);
        // Saving the department must navigate neither the disposed context nor the live one, and
        // the live sessions page keeps its content.
        Assert.Contains("Create Session", sessions.Markup);
    }

    [Fact]
    public async Task ADeletedDepartmentLeavesTheOpenListAtOnce()
    {
        await using var host = await TestHost.StartAsync();
        var session = await host.SignedInSessionAsync();
        (session.SessionId, session.TermId) = (SessionId.New(), TermId.New());
        // The department is put straight into the server store and then synchronised down, so the
        // list has it locally before it renders.
        var arts = host.Store.Store(host.SchoolLicense, [new DepartmentModel { Id = DepartmentId.New(), DepartmentName = "Arts", Description = "Arts" }]).Single();
        await host.Get<IClientServerSynchronise>().SynchroniseDepartment();
        var socket = host.Get<IWebSocketConnection>();
        var connection = socket.ConnectWebSocket();
        using var ui = new PageContext(host);
        // The list is rendered for an authorised user named admin.
        ui.AddAuthorization().SetAuthorized("admin");
        var list = ui.Render<ViewDepartment>();
        list.WaitForAssertion(() => Assert.Contains("Arts", list.Markup));

        // The delete goes through the server, not the page, so the open list has to drop the row
        // without the test re-rendering it.
        await host.Get<IHttpClientService>().HttpClientDelete<QueryMessage, DepartmentId>(arts.Id, "Department", "Delete", CancellationToken.None);

        list.WaitForAssertion(() => Assert.DoesNotContain("Arts", list.Markup), TimeSpan.FromSeconds(10));
        await socket.Disconnect();
        await connection;
    }
}
