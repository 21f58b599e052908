/*
 * Checks three rules without rendering a page. Strongly typed ids must serialize as bare GUIDs in
 * System.Text.Json and in LiteDB. LocalDatabaseAccess must select, update and delete in a per-user
 * database whose name and password are written through SecureCredentials. UserLocalData must merge
 * roles without duplicates. Both database tests first register the common library services on a
 * throwaway ServiceCollection; the collection is discarded, so only side effects of that
 * registration can matter.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.Desktop.DataAccess;
using Galrotro.Desktop.Processors;
using LiteDB;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Galrotro.Tests;

public class RuleTests
{
    [Fact]
    public void IdsTravelAsBareGuidsInJsonAndInLiteDb()
    {
        CommonLibrary.RegisterCommonLibrary.AddCommonLibraryServices(new Microsoft.Extensions.DependencyInjection.ServiceCollection());
        var department = new DepartmentModel { Id = DepartmentId.New(), LicenseId = LicenseId.New(), DepartmentName = "Sciences" };

        var json = JsonSerializer.Serialize(department);
        // The Id property is written as the GUID string itself, not as an object wrapping Value,
        // and the round trip must give back an equal record.
        Assert.Contains($"\"Id\":\"{department.Id.Value}\"", json);
        Assert.Equal(department, JsonSerializer.Deserialize<DepartmentModel>(json));
        Assert.Equal(department.Id.Value.ToString(), department.Id.ToString());

        // An in-memory stream keeps this LiteDB database off disk.
        using var db = new LiteDatabase(new MemoryStream());
        var collection = db.GetCollection<DepartmentModel>("Department");
        collection.Insert(department);
        // Reading the untyped collection shows the stored _id is a BSON Guid equal to Id.Value, so
        // the typed Id maps onto LiteDB's primary key.
        Assert.Equal(department.Id.Value, db.GetCollection("Department").FindAll().Single()["_id"].AsGuid);
        // A query written against the typed id must translate to the same _id lookup and return
        // the row with both ids intact.
        var stored = collection.FindOne(p => p.Id == department.Id);
        Assert.Equal((department.Id, department.LicenseId), (stored.Id, stored.LicenseId));
    }

    [Fact]
    public async Task LocalDatabaseAccessSelectsUpdatesAndDeletesInTheUserFile()
    {
        CommonLibrary.RegisterCommonLibrary.AddCommonLibraryServices(new Microsoft.Extensions.DependencyInjection.ServiceCollection());
        // DocumentRoot is read only for the side effects of that access; the discard shows its
        // value is unused.
        _ = TestHost.DocumentRoot;
        // Disposed is called both before and after the test, around the credentials written on the
        // next line. The finally block also deletes those credentials, so later tests do not
        // inherit them.
        new GetUserDb().Disposed();
        // The N-formatted Guid in the database name gives each run its own database.
        SecureCredentials.EncryptData(new SecureStorageModel { UserId = UserId.New(), DatabaseName = $"rules-{Guid.NewGuid():N}", DatabasePassword = "p@ss" });
        try
        {
            var data = new LocalDatabaseAccess<DepartmentModel>(new GetUserDb(), "Department");
            var licence = LicenseId.New();
            DepartmentModel[] rows =
            [
                new() { Id = DepartmentId.New(), LicenseId = licence, DepartmentName = "Arts" },
                new() { Id = DepartmentId.New(), LicenseId = licence, DepartmentName = "Sciences", LastModified = DateTimeOffset.UtcNow },
                new() { Id = DepartmentId.New(), LicenseId = LicenseId.New(), DepartmentName = "Other school" }
            ];
            // Update is used to insert here: all three rows are new, and SearchCount later reports
            // 3.
            foreach (var row in rows)
                await data.Update(row);

            // The filter keeps one licence, which excludes "Other school". Sorting ascending by
            // name then gives Arts before Sciences.
            Assert.Equal(["Arts", "Sciences"], (await data.Select(p => p.LicenseId == licence, sort: p => p.DepartmentName, isAscending: true)).Select(p => p.DepartmentName));
            // Only Arts still has a default LastModified, because Sciences was stamped with
            // UtcNow.
            Assert.Equal("Arts", (await data.SelectOne(p => p.LastModified == default && p.LicenseId == licence))!.DepartmentName);

            var arts = rows[0].Id;
            // Updating with an existing Id replaces that row: the count stays 3 and only the name
            // changes.
            await data.Update(rows[0] with { DepartmentName = "Humanities" });
            Assert.Equal(3, await data.SearchCount());
            Assert.Equal("Humanities", (await data.SelectOne(p => p.Id == arts))!.DepartmentName);

            // Delete reports whether anything matched: true the first time, false on the repeat,
            // after which SelectOne finds nothing.
            Assert.True(await data.Delete(p => p.Id == arts));
            Assert.False(await data.Delete(p => p.Id == arts));
            Assert.Null(await data.SelectOne(p => p.Id == arts));
        }
        finally
        {
            new GetUserDb().Disposed();
            SecureCredentials.DeleteData();
        }
    }

    [Fact]
    public void UserRolesAreKeptOnceAndCleared()
    {
        var session = new UserLocalData();

        session.Roles([ApplicationRoles.Roles.Teacher, ApplicationRoles.Roles.Bursary]);
        // Roles with arguments adds them to what is held and returns the whole set. Teacher, given
        // twice, is kept once, and the set stays in first-seen order: Teacher, Bursary, Cashier.
        var roles = session.Roles([ApplicationRoles.Roles.Teacher, ApplicationRoles.Roles.Cashier]);

        Assert.Equal([ApplicationRoles.Roles.Teacher, ApplicationRoles.Roles.Bursary, ApplicationRoles.Roles.Cashier], roles);
        session.ClearRoles();
        // Called with no arguments, Roles only returns the set, which ClearRoles has emptied.
        Assert.Empty(session.Roles());
    }
}
