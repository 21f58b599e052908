// Part of the stand-in for the Galrotro server (see README): school fees — deletions of termly fees and of students'
// payments, the payments' sync, and the payment receipts, kept as files and served to the pages that show them.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;

namespace GalrotroServer;

public static class SchoolFeesEndpoints
{
    public static void MapSchoolFees(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();

        app.MapDelete("/SchoolFees/DeleteSchoolFee/{id:guid}", (Guid id, HttpContext context) => Delete<SchoolFeeModel>(store, context, id, ClientServerSyncType.SchoolFee, "School fee"));
        app.MapDelete("/SchoolFees/DeleteStudentFee/{id:guid}", (Guid id, HttpContext context) => Delete<StudentSchoolFeesModel>(store, context, id, ClientServerSyncType.StudentFees, "Student fee"));

        // A payment carries the receipt the server holds for it, whichever of the two reached it first.
        app.MapPost("/SchoolFees/SyncStudentFees", (DataQueryModel<List<StudentSchoolFeesModel>> query, HttpContext context) => query.TypeEnum switch
        {
            QueryTypeEnum.GetAll => store.Changed<StudentSchoolFeesModel>(context.Caller().LicenseId),
            QueryTypeEnum.GetAllSinceLastUpdated => store.Changed<StudentSchoolFeesModel>(context.Caller().LicenseId, query.LastModified),
            _ => Linking(() => store.Store(context.Caller().LicenseId, (query.Data ?? []).Select(p => WithReceipt(store, context, p)), context.BearerToken())),
        });

        // The receipts come back to the client, which then drops its copies; the payment is pushed to every client with its receipt.
        app.MapPost("/SchoolFees/SyncFeeReceipt", (DataQueryModel<List<PaymentReceiptDto>> query, HttpContext context) =>
        {
            var school = context.Caller().LicenseId;
            Directory.CreateDirectory(store.ReceiptDirectory);
            lock (Receipts)
            {
                foreach (var receipt in query.Data ?? [])
                {
                    foreach (var old in Directory.GetFiles(store.ReceiptDirectory, $"{receipt.FeeId}.*"))
                        File.Delete(old);
                    File.WriteAllBytes(Path.Combine(store.ReceiptDirectory, $"{receipt.FeeId}{Path.GetExtension("x" + receipt.Extension)}"), receipt.Receipt);
                    if (store.Changed<StudentSchoolFeesModel>(school).FirstOrDefault(p => p.Id == receipt.FeeId) is { } fee)
                        store.Store(school, [WithReceipt(store, context, fee)]);
                }
            }

            return (query.Data ?? []).Select(p => new PaymentReceiptDto { Id = p.Id, FeeId = p.FeeId, Extension = p.Extension }).ToList();
        });

        app.MapGet("/SchoolFees/Receipt/{file}", (string file) =>
        {
            var path = Path.Combine(store.ReceiptDirectory, Path.GetFileName(file));
            var type = Path.GetExtension(path) == ".pdf" ? "application/pdf" : "image/" + Path.GetExtension(path).TrimStart('.').Replace("jpg", "jpeg");
            return File.Exists(path) ? Results.File(path, type) : Results.NotFound();
        });
    }

    /// <summary>A payment and its receipt, arriving together, are linked one after the other.</summary>
    private static readonly Lock Receipts = new();

    private static List<StudentSchoolFeesModel> Linking(Func<List<StudentSchoolFeesModel>> store)
    {
        lock (Receipts)
            return store();
    }

    private static StudentSchoolFeesModel WithReceipt(ServerStore store, HttpContext context, StudentSchoolFeesModel fee)
        => Directory.Exists(store.ReceiptDirectory) && Directory.GetFiles(store.ReceiptDirectory, $"{fee.Id}.*").FirstOrDefault() is { } path
            ? fee with { FileName = Path.GetFileName(path), DirectUrl = $"{context.Request.Scheme}://{context.Request.Host}/SchoolFees/Receipt/{Path.GetFileName(path)}" }
            : fee;

    private static QueryMessage Delete<T>(ServerStore store, HttpContext context, Guid id, ClientServerSyncType type, string name)
    {
        if (store.Records(typeof(T)).FindOne(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), context.Caller().LicenseId.Value))) is null)
            return new QueryMessage { StatusCode = QueryMessage.Status.HttpError, Message = $"{name} not found" };

        store.RecordDeletion(context.Caller().LicenseId, type, id);
        return new QueryMessage { StatusCode = QueryMessage.Status.Success, Message = $"{name} deleted" };
    }
}

public sealed partial class ServerStore
{
    /// <summary>The payments' receipts, in a folder beside the database file.</summary>
    public string ReceiptDirectory => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_settings["Database"] ?? "galrotro-server.db"))!, "receipts");
}
