// Part of the stand-in for the Galrotro server (see README): the records the program synchronises, kept per school, and the web sockets they are pushed to.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;

namespace GalrotroServer;

/// <summary>A record that a route deleted, for the clients that learn of it through DeleteListItem.</summary>
public class DeletedItem
{
    public int Id { get; set; }
    public LicenseId LicenseId { get; set; }
    public ClientServerSyncType ItemType { get; set; }
    public Guid DeletedId { get; set; }
}

/// <summary>One connected program: who signed in, the token it connected with, and its socket.</summary>
public sealed class SocketClient(Caller caller, string token, WebSocket socket)
{
    private readonly SemaphoreSlim _sending = new(1, 1);

    public Caller Caller { get; } = caller;
    public string Token { get; } = token;

    /// <summary>One binary frame a message, as the program reads them.</summary>
    public async Task Send(ClientServerSyncType type, IEnumerable<byte[]> payloads)
    {
        await _sending.WaitAsync();
        try
        {
            foreach (var payload in payloads)
                await socket.SendAsync(Functions.SerializeTx(new WebsocketTransactionModel { DataType = type, SocketByteData = payload }), WebSocketMessageType.Binary, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or OperationCanceledException)
        {
        }
        finally
        {
            _sending.Release();
        }
    }
}

public sealed partial class ServerStore
{
    /// <summary>The message of the program's web socket that carries each model's changes.</summary>
    public static readonly Dictionary<Type, ClientServerSyncType> SocketTypes = new()
    {
        [typeof(SchoolDetailsModel)] = ClientServerSyncType.Outlet,
        [typeof(SchoolSessionModel)] = ClientServerSyncType.SessionCalendar,
        [typeof(TermModel)] = ClientServerSyncType.Term,
        [typeof(UserRolesModel)] = ClientServerSyncType.StaffRole,
        [typeof(SubjectModel)] = ClientServerSyncType.Subject,
        [typeof(SchoolClassesModel)] = ClientServerSyncType.ClassCategory,
        [typeof(DepartmentModel)] = ClientServerSyncType.Department,
        [typeof(StaffModel)] = ClientServerSyncType.User,
        [typeof(TeachersSubjectModel)] = ClientServerSyncType.UserSubject,
        [typeof(ModerationTeamModel)] = ClientServerSyncType.ModeratorTeam,
        [typeof(ModerateExamModel)] = ClientServerSyncType.ModeratorExamination,
        [typeof(EncryptExaminationModel)] = ClientServerSyncType.Examination,
        [typeof(StudentDetailsModel)] = ClientServerSyncType.StudentDetails,
        [typeof(AffectiveTypesModel)] = ClientServerSyncType.Affective,
        [typeof(AffectivePsychMotorModel)] = ClientServerSyncType.AffectivePsychomotor,
        [typeof(ClassArmsModel)] = ClientServerSyncType.ClassArm,
        [typeof(QuestionModel)] = ClientServerSyncType.Question,
        [typeof(SchoolFeeModel)] = ClientServerSyncType.SchoolFee,
        [typeof(StudentSchoolFeesModel)] = ClientServerSyncType.StudentFees,
        [typeof(ClassTeacherModel)] = ClientServerSyncType.ClassTeacher,
        [typeof(UnitModel)] = ClientServerSyncType.UnitMeasurement,
        [typeof(UnitConversionModel)] = ClientServerSyncType.UnitConverter,
        [typeof(ItemsModel)] = ClientServerSyncType.Items,
        [typeof(StockModel)] = ClientServerSyncType.Stock,
        [typeof(StockBookModel)] = ClientServerSyncType.Stock,
        [typeof(StudentSalesModel)] = ClientServerSyncType.Sales,
    };

    private static readonly string[] Secrets = ["Password", "DbPassword"];
    private static readonly Dictionary<Type, string> CollectionNames = new() { [typeof(StaffModel)] = "Users", [typeof(UserRolesModel)] = "Permissions" };

    private readonly Lock _storing = new();
    private DateTime _lastStamp;

    public ConcurrentDictionary<SocketClient, bool> Clients { get; } = new();
    public ILiteCollection<DeletedItem> Deletions => Database.GetCollection<DeletedItem>("Deletions");

    /// <summary>A model's records, each document holding its school's LicenseId (the staff and roles share the sign-in's collections).</summary>
    public ILiteCollection<BsonDocument> Records(Type model) => Database.GetCollection(CollectionNames.GetValueOrDefault(model, model.Name));

    /// <summary>The school's records of a model stamped after the given time; all of them for the default time.</summary>
    public List<T> Changed<T>(LicenseId school, DateTimeOffset since = default) => [.. Changed(typeof(T), school, since).Cast<T>()];

    public IEnumerable<object> Changed(Type model, LicenseId school, DateTimeOffset since)
        => Records(model).Find(Query.EQ(nameof(LicenseId), school.Value))
            .Where(d => since == default || d["LastModified"].IsDateTime && d["LastModified"].AsDateTime.ToUniversalTime() > since.UtcDateTime)
            .Select(d => Read(model, d)).ToList();

    /// <summary>
    /// Keeps records that a client of the school sent, by Id (so an upload retried adds nothing), stamps those that changed with the
    /// server's time, pushes them to the school's other clients and returns the records as stored.
    /// </summary>
    public List<T> Store<T>(LicenseId school, IEnumerable<T> records, string fromToken = "")
    {
        var collection = Records(typeof(T));
        List<T> stored = [];
        List<object> changed = [];
        DateTime? stamp = null;
        lock (_storing)
        {
            foreach (var record in records)
            {
                var doc = BsonMapper.Global.ToDocument(record);
                doc[nameof(LicenseId)] = school.Value;
                var old = doc["_id"].IsNull ? null : collection.FindById(doc["_id"]);
                if (old is not null && old[nameof(LicenseId)] != doc[nameof(LicenseId)])
                    continue;
                // The staff's passwords never travel: those held stay, a new member of staff's sign-in password is kept as its hash.
                foreach (var secret in Secrets.Where(p => old?.ContainsKey(p) == true))
                    doc[secret] = old![secret];
                if (old?.ContainsKey("Password") != true && doc.ContainsKey("Password"))
                    doc["Password"] = doc["Password"].AsString is { Length: > 0 } password ? Hash(password) : string.Empty;

                doc["LastModified"] = old?["LastModified"] ?? BsonValue.Null;
                if (old is null || Json(typeof(T), old) != Json(typeof(T), doc))
                {
                    doc["LastModified"] = stamp ??= Stamp();
                    collection.Upsert(doc);
                    changed.Add(Read(typeof(T), doc));
                }

                stored.Add((T)Read(typeof(T), doc));
            }
        }

        Push(typeof(T), school, changed, fromToken);
        return stored;
    }

    /// <summary>
    /// A record that a route deleted: it leaves the school's records, and the school's clients learn of it now over the web socket
    /// and on each connection through DeleteListItem.
    /// </summary>
    public void RecordDeletion(LicenseId school, ClientServerSyncType type, Guid id)
    {
        foreach (var model in SocketTypes.Where(p => p.Value == type).Select(p => p.Key))
            Records(model).DeleteMany(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), school.Value)));

        Deletions.Insert(new DeletedItem { LicenseId = school, ItemType = type, DeletedId = id });
        foreach (var client in Clients.Keys.Where(c => c.Caller.LicenseId == school))
            _ = client.Send(ClientServerSyncType.DeleteListItem, [Functions.SerializeTx(new List<DeleteItemsModel> { new() { ItemType = type, DeletedId = id } })]);
    }

    public List<DeleteItemsModel> DeletedItems(LicenseId school)
        => [.. Deletions.Find(p => p.LicenseId == school).Select(p => new DeleteItemsModel { ItemType = p.ItemType, DeletedId = p.DeletedId })];

    /// <summary>The payloads of a message as the program reads them: one record a message where it reads one, else the list.</summary>
    public IEnumerable<byte[]> Payloads(SocketClient client, ClientServerSyncType type, List<object> records)
    {
        var userId = client.Caller.UserId;
        var single = type is ClientServerSyncType.StaffRole or ClientServerSyncType.ModeratorTeam
            || type == ClientServerSyncType.UserSubject && Roles.FindOne(p => p.UserId == userId)?.Roles.Contains(CommonLibrary.Models.ApplicationRoles.Roles.Teacher) != true;
        return single ? records.Select(Functions.SerializeTx) : [Functions.SerializeTx(records)];
    }

    private void Push(Type model, LicenseId school, List<object> records, string fromToken)
    {
        if (records.Count == 0 || !SocketTypes.TryGetValue(model, out var type))
            return;

        foreach (var client in Clients.Keys.Where(c => c.Caller.LicenseId == school && c.Token != fromToken))
            _ = client.Send(type, Payloads(client, type, records));
    }

    private static object Read(Type model, BsonDocument doc)
    {
        foreach (var secret in Secrets.Where(doc.ContainsKey))
            doc[secret] = string.Empty;
        return BsonMapper.Global.ToObject(model, doc);
    }

    private static string Json(Type model, BsonDocument doc) => System.Text.Json.JsonSerializer.Serialize(Read(model, new BsonDocument(doc)), model);

    /// <summary>
    /// The server's time to the second (the precision at which the program compares copies), a second later at least than
    /// the stamp before it, so that every change of a record changes its stamp.
    /// </summary>
    private DateTime Stamp()
    {
        var now = DateTime.UtcNow;
        now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        return _lastStamp = now > _lastStamp ? now : _lastStamp.AddSeconds(1);
    }
}
