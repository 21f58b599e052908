// Part of the stand-in for the Galrotro server (see README): the school's set-up — sessions and terms, deletions of classes,
// arms, departments and subjects, registration-number formats, school details with their logos, and settings.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;

namespace GalrotroServer;

public static class SetupEndpoints
{
    internal static QueryMessage Done(string message) => new() { StatusCode = QueryMessage.Status.Success, Message = message };
    internal static QueryMessage Refused(string message) => new() { StatusCode = QueryMessage.Status.HttpError, Message = message };

    public static void MapSetup(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();
        SeedSchool(store);

        app.MapPost("/Session/Create", (SchoolSessionModel session, HttpContext context) =>
        {
            store.Store(context.Caller().LicenseId, [session with { Id = SessionId.New(), IsSessionActive = false }]);
            return Done($"Session {session.SessionName} created");
        });

        app.MapPost("/Session/Modify", (SchoolSessionModel session, HttpContext context) =>
        {
            var old = store.Changed<SchoolSessionModel>(context.Caller().LicenseId).FirstOrDefault(p => p.Id == session.Id);
            if (old is null)
                return Refused("Session not found");

            store.Store(context.Caller().LicenseId, [old with { SessionName = session.SessionName, SessionStart = session.SessionStart, SessionEnd = session.SessionEnd }]);
            return Done($"Session {session.SessionName} modified");
        });

        // Only one session is the school's current one.
        app.MapGet("/Session/Activate/{id:guid}", (Guid id, HttpContext context) =>
        {
            var sessions = store.Changed<SchoolSessionModel>(context.Caller().LicenseId);
            if (sessions.All(p => p.Id.Value != id))
                return Refused("Session not found");

            store.Store(context.Caller().LicenseId, sessions.Select(p => p with { IsSessionActive = p.Id.Value == id }));
            return Done($"{sessions.First(p => p.Id.Value == id).SessionName} is now the current session");
        });

        app.MapDelete("/Session/Delete/{id:guid}", (Guid id, HttpContext context) =>
        {
            var session = store.Changed<SchoolSessionModel>(context.Caller().LicenseId).FirstOrDefault(p => p.Id.Value == id);
            if (session is null)
                return Refused("Session not found");
            if (session.IsSessionActive)
                return Refused("The current session cannot be deleted");

            store.RecordDeletion(context.Caller().LicenseId, ClientServerSyncType.SessionCalendar, id);
            return Done($"Session {session.SessionName} deleted");
        });

        // Only one term is the school's current one.
        app.MapGet("/Term/Activate/{id:guid}", (Guid id, HttpContext context) =>
        {
            var terms = store.Changed<TermModel>(context.Caller().LicenseId);
            var term = terms.FirstOrDefault(p => p.Id.Value == id);
            if (term is null)
                return Refused("Term not found");

            foreach (var t in terms)
                t.IsActive = t.Id.Value == id;
            store.Store(context.Caller().LicenseId, terms);
            return Done($"{term.TermName} is now the current term");
        });

        app.MapDelete("/Class/Delete/{id:guid}", (Guid id, HttpContext context) => Delete<SchoolClassesModel>(store, context, id, ClientServerSyncType.ClassCategory, "Class"));
        app.MapDelete("/Class/DeleteArm/{id:guid}", (Guid id, HttpContext context) => Delete<ClassArmsModel>(store, context, id, ClientServerSyncType.ClassArm, "Class arm"));
        app.MapDelete("/Department/Delete/{id:guid}", (Guid id, HttpContext context) => Delete<DepartmentModel>(store, context, id, ClientServerSyncType.Department, "Department"));
        app.MapDelete("/Subject/Delete/{id:guid}", (Guid id, HttpContext context) => Delete<SubjectModel>(store, context, id, ClientServerSyncType.Subject, "Subject"));

        app.MapPost("/School/CreateRegNumber", (RegistrationNumberModel format, HttpContext context) =>
        {
            store.Store(context.Caller().LicenseId, [format with { Added = DateTime.UtcNow }]);
            return Done("Registration number format created");
        });

        app.MapPost("/School/Modify", (RegistrationNumberModel format, HttpContext context) =>
        {
            if (store.Changed<RegistrationNumberModel>(context.Caller().LicenseId).All(p => p.Id != format.Id))
                return Refused("Registration number format not found");

            store.Store(context.Caller().LicenseId, [format]);
            return Done("Registration number format modified");
        });

        app.MapDelete("/School/Delete/{id:guid}", (Guid id, HttpContext context) =>
            store.Records(typeof(RegistrationNumberModel)).DeleteMany(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), context.Caller().LicenseId.Value))) > 0
                ? Done("Registration number format deleted")
                : Refused("Registration number format not found"));

        // The logos are kept as files and served to the pages that show them.
        app.MapPost("/School/UpdateSchoolDetails", (SchoolDetailsDto details, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            var old = store.Changed<SchoolDetailsModel>(school).FirstOrDefault() ?? new SchoolDetailsModel { Id = 1 };
            var logos = old.Logos;
            if (details.LogoUploads.Count > 0)
            {
                Directory.CreateDirectory(store.LogoDirectory);
                logos = [.. details.LogoUploads.Select(logo =>
                {
                    var file = $"{logo.RandomId:N}{Path.GetExtension("x" + logo.Extension)}";
                    File.WriteAllBytes(Path.Combine(store.LogoDirectory, file), logo.Logo);
                    return new SchoolLogo { DirectUrl = $"{context.Request.Scheme}://{context.Request.Host}/School/Logo/{file}" };
                })];
            }

            store.Store(school, [new SchoolDetailsModel
            {
                Id = old.Id, Name = details.Name, Address = details.Address, Motto = details.Motto,
                Emails = [.. details.Emails.Where(p => !string.IsNullOrWhiteSpace(p))], Phones = [.. details.Phones.Where(p => !string.IsNullOrWhiteSpace(p))], Logos = logos
            }]);
            return Done("School details updated");
        });

        app.MapGet("/School/Logo/{file}", (string file) =>
        {
            var path = Path.Combine(store.LogoDirectory, Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "image/" + Path.GetExtension(path).TrimStart('.').Replace("jpg", "jpeg")) : Results.NotFound();
        });

        app.MapPost("/School/UpdateSettings", (SchoolSettingsModel settings, HttpContext context) =>
        {
            settings.LicenseId = context.Caller().LicenseId;
            store.Settings.Upsert(settings);
            return Done("Settings saved");
        });
    }

    private static QueryMessage Delete<T>(ServerStore store, HttpContext context, Guid id, ClientServerSyncType type, string name)
    {
        if (store.Records(typeof(T)).FindOne(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), context.Caller().LicenseId.Value))) is null)
            return Refused($"{name} not found");

        store.RecordDeletion(context.Caller().LicenseId, type, id);
        return Done($"{name} deleted");
    }

    /// <summary>The school's three terms and its details, on the first start.</summary>
    private static void SeedSchool(ServerStore store)
    {
        if (store.Changed<TermModel>(store.SchoolLicense).Count == 0)
            store.Store(store.SchoolLicense, new[] { "First Term", "Second Term", "Third Term" }.Select(name => new TermModel { Id = TermId.New(), TermName = name }));
        if (store.Changed<SchoolDetailsModel>(store.SchoolLicense).Count == 0)
            store.Store(store.SchoolLicense, [new SchoolDetailsModel { Id = 1, Name = store.SchoolName }]);
    }
}

public sealed partial class ServerStore
{
    /// <summary>The uploaded logos, in a folder beside the database file.</summary>
    public string LogoDirectory => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_settings["Database"] ?? "galrotro-server.db"))!, "logos");
}
