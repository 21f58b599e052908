// Part of the stand-in for the Galrotro server (see README): the routes that synchronise the program's records, its web socket and the software update.
using System.Net.WebSockets;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using QueryType = CommonLibrary.Models.QuestionQueryModel.QueryType;

namespace GalrotroServer;

public static class SyncEndpoints
{
    public static void MapSync(this WebApplication app)
    {
        // The [SyncServer] declarations of the program (User/Synchronise: StaffEndpoints), then the hand-written syncs of the same form.
        app.MapRecords<SchoolDetailsModel>("School/SyncSchoolDetails");
        app.MapRecords<SchoolClassesModel>("Class/SyncClass");
        app.MapRecords<ClassArmsModel>("Class/SyncClassArm");
        app.MapRecords<DepartmentModel>("Department/Synchronise");
        app.MapRecords<SubjectModel>("Subject/Synchronise");
        app.MapRecords<StudentSubjectModel>("Student/SyncSubject");
        app.MapRecords<ClassTeacherModel>("Teacher/SyncClassTeacher");
        app.MapRecords<AffectiveTypesModel>("AffectivePsychomotor/SyncAffective");
        app.MapRecords<AffectivePsychMotorModel>("AffectivePsychomotor/SyncPsychomotor");
        app.MapRecords<ContinuousAssessmentModel>("Assessment/SyncAssessment", AssessmentEndpoints.RefreshAssessmentModels);
        app.MapRecords<StudentAssessmentModel>("Assessment/SyncStudentAssessment");
        app.MapRecords<SchoolFeeModel>("SchoolFees/SyncSchoolFees");
        app.MapRecords<UnitModel>("Inventory/SyncUnits");
        app.MapRecords<UnitConversionModel>("Inventory/SyncUnitConv");
        app.MapRecords<ItemsModel>("Inventory/SyncItems");
        app.MapRecords<StockModel>("Inventory/SyncStocks", stored: InventoryEndpoints.PostStockBooks);
        app.MapRecords<StockBookModel>("Inventory/SyncStockBooks");
        app.MapRecords<StudentSalesModel>("Sales/SyncStudentSales", stored: InventoryEndpoints.PostStockBooks);
        app.MapRecords<StudentDetailsModel>("Student/Sync");
        app.MapRecords<PrincipalTeachersCommentModel>("School/AutoComment");

        // Students captured on a device become the school's students.
        app.MapPost("/Student/SyncStudent", (DataQueryModel<List<AddStudentDto>> query, HttpContext context, ServerStore store) =>
        {
            store.Store(context.Caller().LicenseId, query.Data.Select(p => StudentEndpoints.Admit(store, context.Caller().LicenseId, p)), context.BearerToken());
            return query.Data;
        });

        app.MapGet("/Session/Query", (HttpContext context, ServerStore store) => store.Changed<SchoolSessionModel>(context.Caller().LicenseId));
        app.MapGet("/Term/All", (HttpContext context, ServerStore store) => store.Changed<TermModel>(context.Caller().LicenseId));
        app.MapGet("/Question/All", (HttpContext context, ServerStore store) => store.Changed<QuestionModel>(context.Caller().LicenseId));
        app.MapGet("/Moderation/Moderators", (HttpContext context, ServerStore store) => store.Changed<ModerationTeamModel>(context.Caller().LicenseId));
        app.MapGet("/Teacher/QuerySubject/{id:guid}", (Guid id, HttpContext context, ServerStore store) =>
            store.Changed<TeachersSubjectModel>(context.Caller().LicenseId).Where(p => p.TeacherId.Value == id || StaffEndpoints.IsAdministrator(store, new UserId(id))));
        app.MapGet("/School/QueryRegNumber/{skip:int}/{take:int}", (int skip, int take, HttpContext context, ServerStore store) =>
            store.Changed<RegistrationNumberModel>(context.Caller().LicenseId).Skip(skip).Take(take));

        // The two-phase syncs: .../true lists what there is (the client reads Id and LastModified), .../false sends the records asked for.
        app.MapPost("/Examination/TeacherExam/{all:bool}", (bool all, ExamQueryModel query, HttpContext context, ServerStore store) =>
            store.Changed<EncryptExaminationModel>(context.Caller().LicenseId).Where(p => all || query.ExamIds.Contains(p.Id)));
        app.MapPost("/Moderation/TeacherModerationExam/{all:bool}", (bool all, List<ExamId> ids, HttpContext context, ServerStore store) =>
            store.Changed<ModerateExamModel>(context.Caller().LicenseId).Where(p => p.AddedBy == context.Caller().UserId && (all || ids.Contains(p.Id))));
        app.MapPost("/Moderation/SyncModerationExam/{all:bool}", (bool all, List<ExamId> ids, HttpContext context, ServerStore store) =>
            store.Changed<ModerateExamModel>(context.Caller().LicenseId).Where(p => p.IsSentForModeration && (all || ids.Contains(p.Id))));

        app.MapPost("/Question/Synchronise", (QuestionQueryModel query, HttpContext context, ServerStore store) =>
        {
            var school = context.Caller().LicenseId;
            var objective = store.Changed<QuestionModel>(school).Where(p => query.QnsIds.Contains(p.Id));
            var theory = store.Changed<TheoryQuestionModel>(school).Where(p => query.QnsIds.Contains(p.Id));
            return query.QType switch
            {
                QueryType.IDsFetcher => Results.Json(objective),
                QueryType.IDsFetcherTheory or QueryType.TheoryQuestions => Results.Json(theory),
                QueryType.SeverCheckForNotUploaded => Results.Json(store.Store(school, query.ObjectiveQns.Select(p => p with { IsSynchronize = true }), context.BearerToken())),
                QueryType.SeverCheckForNotUploadedTheory => Results.Json(store.Store(school, query.TheoryQns.Select(p => p with { IsSynchronize = true }), context.BearerToken())),
                QueryType.TheoryIdsLastModified => Results.Json(store.Changed<TheoryQuestionModel>(school).Where(p => p.TermId == query.TermId && p.UserId == query.UserId)),
                QueryType.infoForModerationObjective => Results.Json(objective.Select(p => new CommonQuestionModel { Id = p.Id, LastModified = p.LastModified })),
                _ => Results.Json(theory.Select(p => new CommonQuestionModel { Id = p.Id, LastModified = p.LastModified })),
            };
        });

        app.MapGet("/Software/LastUpdate/{product}/{platform}", (ServerStore store) =>
            new SoftwareUpdateModel { Version = Version.Parse(store.Software["Version"]!), DirectUrl = store.Software["DirectUrl"] ?? string.Empty });

        app.UseWebSockets();
        app.Map("/Websocket/Connect", Connect);
    }

    /// <summary>
    /// A route of the form of the [SyncServer] declarations: uploads are stored (then <paramref name="stored"/> runs, for what the
    /// server keeps from them), GetAll and GetAllSinceLastUpdated read (after <paramref name="beforeRead"/>).
    /// </summary>
    private static void MapRecords<T>(this WebApplication app, string route, Action<ServerStore, LicenseId>? beforeRead = null, Action<ServerStore, LicenseId>? stored = null)
        => app.MapPost($"/{route}", (DataQueryModel<List<T>> query, HttpContext context, ServerStore store) =>
        {
            if (query.TypeEnum is QueryTypeEnum.GetAll or QueryTypeEnum.GetAllSinceLastUpdated)
                beforeRead?.Invoke(store, context.Caller().LicenseId);
            return query.TypeEnum switch
            {
                QueryTypeEnum.GetAll => store.Changed<T>(context.Caller().LicenseId),
                QueryTypeEnum.GetAllSinceLastUpdated => store.Changed<T>(context.Caller().LicenseId, query.LastModified),
                _ => Stored(store.Store(context.Caller().LicenseId, query.Data ?? [], context.BearerToken()), () => stored?.Invoke(store, context.Caller().LicenseId)),
            };
        });

    private static List<T> Stored<T>(List<T> records, Action then)
    {
        then();
        return records;
    }

    /// <summary>
    /// The program's web socket (the bearer token was checked before): it answers DeleteListItem with the school's deletions and each
    /// UserStartUpSync with the records changed since the client's time, and carries the pushes of the store.
    /// </summary>
    private static async Task Connect(HttpContext context, ServerStore store)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var client = new SocketClient(context.Caller(), context.BearerToken(), socket);
        store.Clients[client] = true;
        try
        {
            var buffer = new byte[64 * 1024];
            using var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                var received = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    break;
                }

                message.Write(buffer, 0, received.Count);
                if (!received.EndOfMessage)
                    continue;

                var data = received.MessageType == WebSocketMessageType.Binary ? Functions.DeserializeTx<WebsocketTransactionModel>(message.ToArray()) : null;
                message.SetLength(0);
                if (data?.DataType == ClientServerSyncType.DeleteListItem)
                    await client.Send(ClientServerSyncType.DeleteListItem, [Functions.SerializeTx(store.DeletedItems(client.Caller.LicenseId))]);
                else if (data?.DataType == ClientServerSyncType.UserStartUpSync && Functions.DeserializeTx<ClientServerSyncModel>(data.SocketByteData) is { } since)
                {
                    var model = ServerStore.SocketTypes.FirstOrDefault(p => p.Value == since.SyncType).Key;
                    var records = model is null ? [] : store.Changed(model, client.Caller.LicenseId, since.LastModified).ToList();
                    if (records.Count > 0)
                        await client.Send(since.SyncType, store.Payloads(client, since.SyncType, records));
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
        finally
        {
            store.Clients.TryRemove(client, out _);
        }
    }
}
