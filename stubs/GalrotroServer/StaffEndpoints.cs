// Part of the stand-in for the Galrotro server (see README): the school's staff — new members with a password of the server's
// making (kept in an outbox in place of the e-mail), their roles, a user's own new password, teachers' subjects and class teachers.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using AppRoles = CommonLibrary.Models.ApplicationRoles.Roles;
using static GalrotroServer.SetupEndpoints;

namespace GalrotroServer;

/// <summary>An e-mail the server would send; the stand-in keeps it (and logs it) instead.</summary>
public class SentMail
{
    public int Id { get; set; }
    public string To { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public static class StaffEndpoints
{
    private static readonly Lock Allocating = new();
    private const string PasswordCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789#@";

    public static void MapStaff(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();
        var logger = app.Services.GetRequiredService<ILogger<SentMail>>();

        // New staff get an account of their own: a password (marked as the default one) and a local database.
        app.MapPost("/User/Synchronise", (DataQueryModel<List<StaffModel>> query, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            if (query.TypeEnum is QueryTypeEnum.GetAll or QueryTypeEnum.GetAllSinceLastUpdated)
                return store.Changed<StaffModel>(school, query.TypeEnum == QueryTypeEnum.GetAll ? default : query.LastModified);

            // One upload at a time, so that a member uploaded twice at once gets one account.
            lock (Allocating)
            {
                var staff = (query.Data ?? []).Select(member => store.Staff.FindById(member.Id.Value) is { } old
                    ? member with { IsPasswordReset = old.IsPasswordReset, DbName = old.DbName }
                    : NewAccount(store, logger, member));
                return store.Store(school, staff.ToList(), context.BearerToken());
            }
        });

        app.MapPost("/User/SetPassword", (StaffModel request, HttpContext context) =>
        {
            var caller = context.Caller();
            if (request.Password.Length < 6)
                return Refused("The password must have at least 6 characters");

            var staff = store.Staff.FindById(caller.UserId.Value)!;
            store.Staff.Update(staff with { Password = ServerStore.Hash(request.Password) });
            store.Store(caller.LicenseId, [staff with { IsPasswordReset = false }], context.BearerToken());
            return Done("Password changed");
        });

        // Every member of staff but the administrator, with the roles they hold (none yet for a new member).
        app.MapGet("/User/AllStaffRoles", (HttpContext context) =>
        {
            var caller = context.Caller();
            if (!IsAdministrator(store, caller.UserId))
                return Results.StatusCode(StatusCodes.Status403Forbidden);

            var roles = store.Changed<UserRolesModel>(caller.LicenseId);
            return Results.Json(store.Changed<StaffModel>(caller.LicenseId).Where(p => p.Id != caller.UserId)
                .Select(p => roles.FirstOrDefault(r => r.UserId == p.Id) ?? new UserRolesModel { Id = p.Id, UserId = p.Id, LicenseId = caller.LicenseId }));
        });

        app.MapPost("/User/AssignRole", (UserRolesModel request, HttpContext context) =>
        {
            var caller = context.Caller();
            if (!IsAdministrator(store, caller.UserId))
                return Refused("Only an administrator assigns roles");
            if (store.Changed<StaffModel>(caller.LicenseId).FirstOrDefault(p => p.Id == request.UserId) is not { } staff)
                return Refused("Staff not found");

            store.Store(caller.LicenseId, [new UserRolesModel { Id = staff.Id, UserId = staff.Id, LicenseId = caller.LicenseId, Roles = [.. request.Roles.Distinct()] }], context.BearerToken());
            return Done($"Roles of {staff.Fullname()} saved");
        });

        // A teacher has one record of class/subject pairs a term.
        app.MapPost("/Teacher/AssignSubject", (TeachersSubjectModel request, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            if (store.Changed<StaffModel>(school).FirstOrDefault(p => p.Id == request.TeacherId) is not { } teacher)
                return Refused("Teacher not found");

            lock (Allocating)
            {
                // A teacher's first record of the term gets the next number of the records' ids.
                var old = store.Changed<TeachersSubjectModel>(school).FirstOrDefault(p => p.TeacherId == request.TeacherId && p.SessionId == request.SessionId && p.TermId == request.TermId);
                var id = old?.Id ?? store.Records(typeof(TeachersSubjectModel)).FindAll().Select(d => d["_id"].AsInt32).DefaultIfEmpty().Max() + 1;
                store.Store(school, [request with { Id = id, Added = old?.Added ?? request.Added }], context.BearerToken());
            }
            return Done($"{request.Subjects.Count} subject(s) assigned to {teacher.Fullname()}");
        });

        app.MapDelete("/Teacher/RemoveClassTeacher/{id:guid}", (Guid id, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            if (store.Changed<ClassTeacherModel>(school).All(p => p.Id.Value != id))
                return Refused("Class teacher not found");

            store.RecordDeletion(school, ClientServerSyncType.ClassTeacher, id);
            return Done("Class teacher removed");
        });
    }

    public static bool IsAdministrator(ServerStore store, UserId userId)
        => store.Roles.FindOne(p => p.UserId == userId)?.Roles.Contains(AppRoles.Administrator) == true;

    private static StaffModel NewAccount(ServerStore store, ILogger logger, StaffModel member)
    {
        var password = Functions.Randomise(PasswordCharacters, 10);
        var mail = new SentMail
        {
            To = member.Email, Subject = $"Your {store.SchoolName} account", Password = password,
            Body = $"Dear {member.Fullname()}, sign in with {member.Email} and the password {password}, then choose a password of your own."
        };
        store.Database.GetCollection<SentMail>("Outbox").Insert(mail);
        logger.LogWarning("E-mail to {To}: {Body}", mail.To, mail.Body);
        return member with
        {
            Password = password, IsPasswordReset = true, IsAccountActive = true,
            DbName = $"galrotro_{member.Id.Value:N}", DbPassword = Functions.Randomise(PasswordCharacters, 16)
        };
    }
}
