/*
 * Builds a service provider the way the program joins its MAUI services, with FileUserDb giving
 * them a password-protected LiteDB file in the temp folder, and checks three things. The first is
 * that the local stores the MAUI registration declares are exactly the desktop registration's and
 * each resolves to LocalDatabaseAccess. The second is that a store's writes survive closing and
 * reopening that file. The third is that signing in yields an authenticated principal whose role
 * claims are the roles' numbers. Each test creates and disposes its own FileUserDb, so no two
 * tests share a database file.
 */
using System.Security.Claims;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;
using LiteDB.Async;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Processors;
using Maui = Galrotro.AllPlatform.Processors;

namespace Galrotro.Tests;

/// <summary>
/// 001's MAUI shell classes that run on net10.0, joined as its MauiProgram joins them, with the user's local database
/// in a LiteDB file (its GetUserDb finds that file through MAUI's SecureStorage, which runs on a device only).
/// </summary>
public class AllPlatformTests
{
    private sealed class FileUserDb : Maui.IUserDb, IDisposable
    {
        /// <summary>
        /// A fresh Guid in the name gives every instance its own file, so tests running in parallel
        /// never open the same database.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), $"allplatform-{Guid.NewGuid():N}.db");
        private LiteDatabaseAsync? _db;

        /// <summary>
        /// Opened lazily and cached, so every store resolved from one provider shares one
        /// connection. EnumAsInteger makes LiteDB store enums as numbers. disposeDatabase: true
        /// lets disposing the async wrapper close the LiteDatabase and its file as well.
        /// </summary>
        public ILiteDatabaseAsync Database() => _db ??= new(new LiteDatabase(new LiteDB.Engine.LiteEngine(
            new LiteDB.Engine.EngineSettings { Filename = file, Password = "p@ss", AutoRebuild = true })) { Mapper = { EnumAsInteger = true } }, disposeDatabase: true);

        /// <summary>
        /// Closes the database and clears the cache, so the next Database() call reopens the same
        /// file from disk; the reopening test relies on this.
        /// </summary>
        public void Disposed()
        {
            _db?.Dispose();
            _db = null;
        }

        /// <summary>
        /// The database is closed before the file is deleted, because LiteDB holds the file open
        /// while the database is in use.
        /// </summary>
        public void Dispose()
        {
            Disposed();
            File.Delete(file);
        }
    }

    /// <summary>
    /// Registration order matters for single lookups: Microsoft's container resolves the last
    /// registration of a service type. The file database and the login provider are added after
    /// RegisterAllServices, so they are the ones handed out.
    /// </summary>
    private static ServiceProvider Services(Maui.IUserDb db)
    {
        var services = new ServiceCollection().AddLogging();
        services.RegisterAllServices();
        services.AddSingleton(db);
        Maui.RegisterDb.RegisterDbApplicationServices(services);
        services.AddSingleton<AuthenticationStateProvider, Maui.LoginAuthenticationStateProvider>();
        return services.BuildServiceProvider();
    }

    [Fact]
    public void EveryLocalStoreResolvesTo001sLocalDatabaseAccessAndTheSynchronisationTakesThem()
    {
        using var db = new FileUserDb();
        using var services = Services(db);
        // Each registration method is run on an empty collection only to read the service types it
        // adds; it returns the collection, so its descriptors can be listed.
        var stores = Maui.RegisterDb.RegisterDbApplicationServices(new ServiceCollection()).Select(d => d.ServiceType).ToList();
        var desktopStores = Galrotro.Desktop.Processors.RegisterDb.RegisterDbApplicationServices(new ServiceCollection()).Select(d => d.ServiceType);

        // Sorting both lists of full names makes the check independent of registration order,
        // while a type added twice would still make the lists differ.
        Assert.Equal(desktopStores.Select(t => t.FullName).Order(), stores.Select(t => t.FullName).Order());
        // The expected implementation is built from each service's own type argument, so for
        // example the ILocalDataAccess<SubjectModel> service must resolve to
        // LocalDatabaseAccess<SubjectModel>.
        Assert.All(stores, type => Assert.Equal(typeof(Maui.LocalDatabaseAccess<>).MakeGenericType(type.GetGenericArguments()), services.GetRequiredService(type).GetType()));
        Assert.IsType<SynchroniseClientWithServer>(services.GetRequiredService<IClientServerSynchronization>());
    }

    [Fact]
    public async Task ALocalStoreKeepsItsRecordsInTheLiteDbFileAcrossAReopening()
    {
        using var db = new FileUserDb();
        using var services = Services(db);
        var subjects = services.GetRequiredService<ILocalDataAccess<SubjectModel>>();
        var licence = LicenseId.New();
        // Both subjects share one licence, which the final Select filters on, so only this test's
        // records are counted.
        await subjects.InsertMany([new() { Id = SubjectId.New(), LicenseId = licence, SubjectName = "Physics" }, new() { Id = SubjectId.New(), LicenseId = licence, SubjectName = "Biology" }]);
        var physics = (await subjects.SelectOne(p => p.SubjectName == "Physics"))!;
        // The record copy keeps physics.Id, so Update has to replace the stored subject rather
        // than add a third one.
        await subjects.Update(physics with { SubjectName = "Chemistry" });
        Assert.True(await subjects.Delete(p => p.SubjectName == "Biology"));
        // Closes the file here. The store resolved next has to reopen it, so the assertion reads
        // what reached disk rather than what is cached in memory.
        db.Disposed();

        var reopened = services.GetRequiredService<ILocalDataAccess<SubjectModel>>();
        // Of the two inserts, one rename and one delete, only the first subject should remain,
        // under its old Id with the new name.
        Assert.Equal([(physics.Id, "Chemistry")], (await reopened.Select(p => p.LicenseId == licence)).Select(p => (p.Id, p.SubjectName)));
    }

    [Fact]
    public async Task SigningInWithAUserAndRolesGivesAnAuthenticatedUserWithTheRolesAsNumbers()
    {
        using var db = new FileUserDb();
        using var services = Services(db);
        var provider = (Maui.LoginAuthenticationStateProvider)services.GetRequiredService<AuthenticationStateProvider>();
        Task<AuthenticationState>? notified = null;
        // The handler keeps the task the provider raises, so the test can later compare the
        // principal it carries with the one GetAuthenticationStateAsync returns.
        provider.AuthenticationStateChanged += state => notified = state;
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        var staff = new StaffModel { Id = UserId.New(), Email = "teacher@galrotro.school" };
        // Logging in takes the staff record together with its roles record.
        await provider.LogInAsync(staff, new UserRolesModel { UserId = staff.Id, Roles = [ApplicationRoles.Roles.AddClass, ApplicationRoles.Roles.AddDepartment] });

        var user = (await provider.GetAuthenticationStateAsync()).User;
        // Assert.Same requires the state sent to subscribers to hold the very principal that a
        // later query returns, not an equal copy.
        Assert.Same(user, (await notified!).User);
        Assert.Equal("GalrotroApp", user.Identity!.AuthenticationType);
        Assert.Equal((staff.Email, staff.Id.ToString()), (user.FindFirstValue(ClaimTypes.Email), user.FindFirstValue(ClaimTypes.NameIdentifier)));
        // Each role is claimed as its numeric value in the order given, so the two roles appear as
        // "3" and "4".
        Assert.Equal(["3", "4"], user.FindAll(ClaimTypes.Role).Select(c => c.Value));
    }
}
