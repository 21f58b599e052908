using Bunit;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.UILibrary.Components.Pages.Department;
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
        await host.SignedInStateAsync();
        await host.Get<Galrotro.Desktop.Processors.ApplicationStartUp>().LoadStartUp();
        return host;
    }

    private static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : class
    {
        var until = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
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
        dialog.FindAll("input")[1].Change("Sciences and Technology");
        dialog.Find("button").Click();
        Assert.Contains("Department name cannot be empty", ui.Alerts);
        Assert.Equal(0, await departments.SearchCount());

        dialog.FindAll("input")[0].Change("Sciences");
        dialog.Find("button").Click();

        var local = await Eventually(async () => (await departments.Select(p => p.LicenseId == host.SchoolLicense)).SingleOrDefault());
        var stored = await Eventually(() => Task.FromResult(host.Server.Services.GetRequiredService<ServerStore>().Changed<DepartmentModel>(host.SchoolLicense).FirstOrDefault()));
        Assert.Equal("Sciences", stored.DepartmentName);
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

        foreach (var name in new[] { "2025/2026", "2026/2027" })
            Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientQuery<QueryMessage>(new SchoolSessionModel { SessionName = name, SessionStart = new DateOnly(2025, 9, 8), SessionEnd = new DateOnly(2026, 7, 24) }, "Session", "Create", CancellationToken.None)).StatusCode);
        await sync.SynchroniseSession();
        var created = await sessions.Select(p => p.LicenseId == host.SchoolLicense);
        Assert.Equal(["2025/2026", "2026/2027"], created.Select(p => p.SessionName).Order());

        var first = created.Single(p => p.SessionName == "2025/2026");
        var second = created.Single(p => p.SessionName == "2026/2027");
        await server.HttpClientQuery<QueryMessage>(first with { SessionName = "2025/26" }, "Session", "Modify", CancellationToken.None);
        await server.HttpClientQueryGet<QueryMessage>($"{second.Id}", "Session", "Activate", CancellationToken.None);
        await server.HttpClientQueryGet<QueryMessage>($"{first.Id}", "Session", "Activate", CancellationToken.None);
        await sync.SynchroniseSession();

        var local = await sessions.Select(p => p.LicenseId == host.SchoolLicense);
        Assert.Equal(first.Id, Assert.Single(local, p => p.IsSessionActive).Id);
        Assert.Equal("2025/26", local.Single(p => p.Id == first.Id).SessionName);
        Assert.Equal(first.Id, session.SessionId);

        // The current session can't be deleted: the server refuses and the local record stays.
        var refused = await server.HttpClientDelete<QueryMessage, SessionId>(first.Id, "Session", "Delete", CancellationToken.None);
        Assert.NotEqual(QueryMessage.Status.Success, refused.StatusCode);
        Assert.Equal(QueryMessage.Status.Success, (await server.HttpClientDelete<QueryMessage, SessionId>(second.Id, "Session", "Delete", CancellationToken.None)).StatusCode);
        await sync.SynchroniseSession();
        Assert.Equal(first.Id, Assert.Single(await sessions.Select(p => p.LicenseId == host.SchoolLicense)).Id);

        await sync.SynchroniseTerm();
        var firstTerm = (await host.Get<ILocalDataAccess<TermModel>>().Select(p => p.TermName == "First Term")).Single();
        await server.HttpClientQueryGet<QueryMessage>($"{firstTerm.Id}", "Term", "Activate", CancellationToken.None);
        await sync.SynchroniseTerm();
        Assert.Equal(firstTerm.Id, session.TermId);

        using var ui = new PageContext(host);
        var menu = ui.Render<SideBarMenu>();
        menu.WaitForAssertion(() => Assert.Contains("Inventory and Sales", menu.Markup));
        Assert.DoesNotContain(ui.Alerts, p => p.StartsWith("Kindly"));
    }
}
