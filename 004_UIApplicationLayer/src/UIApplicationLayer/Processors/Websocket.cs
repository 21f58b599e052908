/*
 * Keeps one client WebSocket open to the server while a user is logged in, and turns the binary
 * messages it receives into changes to local data. ConnectWebSocket builds a ws or wss address
 * from the session's server URL and authenticates with the session JWT. After a failed attempt it
 * waits three seconds and retries. Once connected, ProcessWebSocketConnection starts the start-up
 * requests without waiting for them, then reads messages. ProcessUserSync sends each message to a
 * store update, a delete, a full resync through one of the two synchronisation services, or an
 * on-screen alert. Outgoing requests all pass through SendData, and the shared UserLocalData
 * login, session and term values decide whether any of this runs.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Models.Notification;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Buffers;
using System.Net.WebSockets;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Interfaces;

namespace UIApplicationLayer.Processors;

/// <summary>
/// Every dependency is resolved from the service provider, either in the constructor or when a
/// message needs it. Instances share one static gate, so only one connect loop runs at a time
/// across all of them.
/// </summary>
public class Websocket: IWebSocketConnection
{
    /// <summary>
    /// Used for the constructor's lookups and again while running, for stores and services that
    /// have no field of their own (school details, terms, affective and psychomotor data, the app
    /// updater).
    /// </summary>
    private IServiceProvider _serviceProvider;
    /// <summary>
    /// Shared session state read on every pass of the connect loop and by each message handler.
    /// Disconnect writes IsLoggedIn to false, which is what stops the reconnect loop.
    /// </summary>
    private UserLocalData _sessionVariables;
    
    #region Dependency Injections

    private readonly ILocalDataAccess<SchoolSessionModel> _sessionDb;
    private readonly ILocalDataAccess<SchoolClassesModel> _classDb;
    private readonly ILocalDataAccess<ClassArmsModel> _classArmDb;
    private readonly ILocalDataAccess<SchoolFeeModel> _schoolFeeDb;
    private readonly ILocalDataAccess<StudentSchoolFeesModel> _studentFeeDb;
    private readonly ILocalDataAccess<QuestionModel> _questionDb;
    private readonly ILocalDataAccess<SubjectModel> _subjectDb;
    private readonly ILocalDataAccess<StudentDetailsModel> _studentDb;
    private readonly ILocalDataAccess<DepartmentModel> _departmentDb;
    private readonly ILocalDataAccess<UserRolesModel> _roleDb;
    private readonly ILocalDataAccess<StaffModel> _userDb;
    private readonly ILocalDataAccess<ModerationTeamModel> _moderatorTeamDb;
    private readonly ILocalDataAccess<ModerateExamModel> _moderationExamDb;
    private readonly ILocalDataAccess<EncryptExaminationModel> _mainExamDb;
    private readonly ILocalDataAccess<TeachersSubjectModel> _teacherSubjectDb;
    private readonly ILocalDataAccess<StudentSubjectModel> _studentSubjectDb;
    private readonly ILocalDataAccess<ClassTeacherModel> _classTeacherDb;
    private readonly ILocalDataAccess<UnitModel> _unitDb;
    private readonly ILocalDataAccess<UnitConversionModel> _unitConvDb;
    private readonly ILocalDataAccess<ItemsModel> _itemDb;
    /// <summary>
    /// The two synchronisation services do the full pulls from the server: SynchroniseSession,
    /// Term, Students, Role and similar calls go through _sync, while subjects, classes, fees,
    /// units, items, stock and sales go through _sync2.
    /// </summary>
    private readonly IClientServerSynchronization _sync;
    private readonly IClientServerSynchronise _sync2;

    #endregion
    
    /// <summary>
    /// The socket currently in use. It is set only after ConnectAsync succeeds, and SendData,
    /// IsConnected, Disconnect and ProcessStartUpCheck all check it before they touch it.
    /// </summary>
    private ClientWebSocket? _webSocket;
    /// <summary>
    /// Static, so it is shared by every instance: a second ConnectWebSocket call waits for the
    /// first loop to finish.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Per-instance lock that lets only one SendAsync run at a time. The start-up tasks and any
    /// other callers can send at the same moment, and a ClientWebSocket allows just one send in
    /// progress.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

    private readonly IHttpClientService _client;
    
    /// <summary>
    /// Holds the last WebSocket address built by ConnectWebSocket. It is rebuilt from ServerUrl on
    /// every attempt, so a changed server URL takes effect on the next reconnect.
    /// </summary>
    private string _address;

    /// <summary>
    /// GetRequiredService throws if a service is not registered, so the instance cannot be built
    /// unless every store and service listed here can be resolved.
    /// </summary>
    public Websocket(IServiceProvider serviceProvider, UserLocalData sessionVariables)
    {
        _serviceProvider = serviceProvider;
        _sessionVariables = sessionVariables;
        
        _sessionDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolSessionModel>>();
        _classDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolClassesModel>>();
        _classArmDb = _serviceProvider.GetRequiredService<ILocalDataAccess<ClassArmsModel>>();
        _schoolFeeDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolFeeModel>>();
        _studentFeeDb = _serviceProvider.GetRequiredService<ILocalDataAccess<StudentSchoolFeesModel>>();
        _questionDb = _serviceProvider.GetRequiredService<ILocalDataAccess<QuestionModel>>();
        _subjectDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SubjectModel>>();
        _studentDb = _serviceProvider.GetRequiredService<ILocalDataAccess<StudentDetailsModel>>();
        _departmentDb = _serviceProvider.GetRequiredService<ILocalDataAccess<DepartmentModel>>();
        _roleDb = _serviceProvider.GetRequiredService<ILocalDataAccess<UserRolesModel>>();
        _userDb = _serviceProvider.GetRequiredService<ILocalDataAccess<StaffModel>>();
        _moderatorTeamDb = _serviceProvider.GetRequiredService<ILocalDataAccess<ModerationTeamModel>>();
        _moderationExamDb = _serviceProvider.GetRequiredService<ILocalDataAccess<ModerateExamModel>>();
        _mainExamDb = _serviceProvider.GetRequiredService<ILocalDataAccess<EncryptExaminationModel>>();
        _teacherSubjectDb = _serviceProvider.GetRequiredService<ILocalDataAccess<TeachersSubjectModel>>();
        _studentSubjectDb = _serviceProvider.GetRequiredService<ILocalDataAccess<StudentSubjectModel>>();
        _classTeacherDb = _serviceProvider.GetRequiredService<ILocalDataAccess<ClassTeacherModel>>();
        _unitDb = _serviceProvider.GetRequiredService<ILocalDataAccess<UnitModel>>();
        _unitConvDb = _serviceProvider.GetRequiredService<ILocalDataAccess<UnitConversionModel>>();
        _itemDb = _serviceProvider.GetRequiredService<ILocalDataAccess<ItemsModel>>();
        _sync = _serviceProvider.GetRequiredService<IClientServerSynchronization>();
        _sync2 = _serviceProvider.GetRequiredService<IClientServerSynchronise>();

        _client = _serviceProvider.GetRequiredService<IHttpClientService>();
    }

    /// <summary>
    /// Runs until the user logs out or a connection ends normally. Attempts that throw are retried
    /// three seconds later, while a connection whose receive loop returns is not reopened by this
    /// call.
    /// </summary>
    public async Task ConnectWebSocket(bool isWasm = false)
    {
        // If another loop still holds the gate after two minutes, the call returns without
        // connecting and without releasing the gate, because it never acquired it.
        if(!await SemaphoreSlim.WaitAsync(TimeSpan.FromMinutes(2))) return;
        
        // Nothing cancels the connect, receive or delay calls. The loops end only when the socket
        // state or the session login changes.
        var ctl = CancellationToken.None;
        
        // The condition is checked again only after a continue. Disconnect clearing IsLoggedIn, or
        // a cleared UserId, stops the retries.
        while (_sessionVariables.UserId != UserId.Empty && _sessionVariables.IsLoggedIn)
        {
            try
            {
                try
                {
                    //if we are not using the DI for websocket i.e managing the life of the service ourselves
                    using var webSocket = new ClientWebSocket();
                        
                    _address = _sessionVariables.ServerUrl.Replace("http://", "ws://")
                        .Replace("https://", "wss://");

                    // Browser WebSocket clients cannot set request headers, so in WASM the token
                    // travels as the requested subprotocol instead of an Authorization header.
                    if (isWasm)
                    {
                        var jwt = _sessionVariables.JwtToken;
                        
                        // With no token, a GET to the Websocket Ping endpoint is made first. The
                        // token is then read again from the session rather than from the local
                        // copy, so any token that call stores is used.
                        if (string.IsNullOrWhiteSpace(jwt))
                        {
                            await _client.HttpClientQueryGet<bool>("", "Websocket", "Ping", ctl);
                        }

                        // If there is still no token, a fixed subprotocol name is requested in its
                        // place.
                        var subprotocol = !string.IsNullOrWhiteSpace(_sessionVariables.JwtToken)
                            ? _sessionVariables.JwtToken
                            : "Example_Wasm_Client";
                        
                        _address += "/Websocket/ConnectWasm";

                        webSocket.Options.AddSubProtocol(subprotocol);
                    }
                    else
                    {
                        // Desktop and server clients connect to a separate endpoint. They send the
                        // token as a bearer header and keep the link alive with a ping every
                        // minute.
                        _address += "/Websocket/Connect";
         
                        webSocket.Options.KeepAliveInterval = TimeSpan.FromMinutes(1);
                        
                        // An empty token still produces the header, as the bare "Bearer " prefix.
                        webSocket.Options.SetRequestHeader("Authorization", $"Bearer {_sessionVariables.JwtToken}");
                    }
                    
                    // A refused handshake raises a WebSocketException, which is handled below. An
                    // invalid ServerUrl makes the Uri constructor throw, which falls to the
                    // general catch and is retried.
                    await webSocket.ConnectAsync(new Uri(_address), ctl);

                    // Stored only after the handshake succeeds, so SendData and IsConnected never
                    // see a socket that is still connecting.
                    _webSocket = webSocket;

                    //if this is a local scoped service then we have to keep the service alive using a loop
                    await ProcessWebSocketConnection(ctl);
                }
                catch (WebSocketException exp)
                {
                    // The status code is found by searching the exception message for "401". In
                    // that case the Ping endpoint is called before the next attempt, and the next
                    // attempt reads the session token again.
                    if (exp.Message.Contains("401"))
                    {
                        await _client.HttpClientQueryGet<bool>("", "Websocket", "Ping", ctl);
                    }

                    // The continue still runs the finally block, so every retry waits three
                    // seconds first.
                    continue;
                }
                catch (Exception)
                {
                    // ignored
                    continue;
                }
            }
            finally
            {
                //wait for 3 seconds before reconnecting
                await Task.Delay(TimeSpan.FromSeconds(3), ctl);
            }

            // Reached only when ProcessWebSocketConnection returns without throwing, meaning the
            // socket has left the Open state. The loop then ends instead of reconnecting.
            break;
        }

        // Releases the static gate so a later ConnectWebSocket call can start a new loop.
        SemaphoreSlim.Release();
    }

    /// <summary>
    /// Ends the session as well as the socket. Any errors from closing or disposing are ignored.
    /// </summary>
    public async Task Disconnect()
    {
        try
        {
            // Set first so that the connect loop's condition fails, and no reconnect follows the
            // close below.
            _sessionVariables.IsLoggedIn = false;
            
            // Nothing to close if no connection was ever made. The login flag has already been
            // cleared.
            if (_webSocket == null) return;

            // The close handshake is only tried on an open socket. Once the state leaves Open, the
            // receive loop in ProcessWebSocketConnection stops.
            if (_webSocket.State == WebSocketState.Open)
            {
                await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close", CancellationToken.None);
            }
                
            // The field keeps pointing at the disposed socket afterwards. IsConnected then goes by
            // its State alone.
            _webSocket.Dispose();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Starts the start-up work without awaiting it, then receives messages until the socket leaves
    /// the Open state. That work, and each message handler, runs alongside the receive loop, so
    /// handlers can finish in any order.
    /// </summary>
    private async Task ProcessWebSocketConnection(CancellationToken ctl)
    {
        // A full start-up sync is requested from the synchronisation service. Like the tasks below
        // it is not awaited, and SafeFireAndForget swallows its exceptions.
        var startUpSync = _serviceProvider.GetRequiredService<IClientServerSynchronization>().StartUpSync();
        startUpSync.SafeFireAndForget();

        // These two tasks send their requests through SendData. The socket is already open here,
        // so their requests can go out at once, and the replies come back through the receive loop
        // below.
        var processStartWork = ProcessStartUpCheck();
        processStartWork.SafeFireAndForget();

        var deletedWork = QueryDeletedItems();
        deletedWork.SafeFireAndForget();

        // The app update check runs only outside development builds, and only for sessions allowed
        // to update.
        if (!CommonLibrary.Processor.Functions.IsDevelopment && _sessionVariables.CanUpdate)
        {
            var updateCheck = _serviceProvider.GetRequiredService<Interfaces.IAppUpdater>().CheckAppUpdate();
            updateCheck.SafeFireAndForget();
        }
        
        //make sure we can message our server client 10 megabytes limit for returned binary data
        var rented = ArrayPool<byte>.Shared.Rent(1024 * 1024 * 10);
        
        // The buffer rented just above holds at least 10 × 1024 × 1024 = 10,485,760 bytes, and
        // ArrayPool may hand back a larger one. Each message is read into it from offset zero, so
        // one buffer serves every message.
        while (_webSocket?.State == WebSocketState.Open)
        {
            try
            {
                // The first fragment always goes to the start of the buffer, and received counts
                // how many bytes are filled so far.
                var processed = await _webSocket.ReceiveAsync(new ArraySegment<byte>(rented), ctl);
                var received = processed.Count;

                // Later fragments are appended after the bytes already received, until the message
                // ends or the buffer is full. A payload is therefore capped at the rented array's
                // length.
                while (!processed.EndOfMessage && received < rented.Length)
                {
                    processed = await _webSocket.ReceiveAsync(new ArraySegment<byte>(rented, received, rented.Length - received), ctl);
                    received += processed.Count;
                }

                // Text frames are skipped, and so are close frames. After a close frame the socket
                // is no longer Open, so the loop condition ends the loop.
                if(processed.MessageType != WebSocketMessageType.Binary) continue;

                // The range copies just the received bytes into a new array. The deserializer sees
                // only this message, not stale bytes left in the buffer by earlier, longer
                // messages.
                var binaryData = CommonLibrary.Processor.Functions.DeserializeTx<WebsocketTransactionModel>(rented[..received]);

                if (binaryData != null)
                {
                    // Each message is handled without being awaited, so the next receive starts at
                    // once. Two messages can therefore be applied in either order, and any failure
                    // in a handler is swallowed.
                    ProcessUserSync(binaryData).SafeFireAndForget(ConfigureAwaitOptions.None);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Asks the server for the list of deleted records. The request carries only the DeleteListItem
    /// type, and the server's reply, of the same type, is routed by ProcessUserSync to
    /// ProcessDeletedItems.
    /// </summary>
    private async Task QueryDeletedItems()
    {
        var data = new WebsocketTransactionModel()
        {
            DataType = ClientServerSyncType.DeleteListItem,
        };

        // The result is ignored. If the socket is not open, SendData returns false and nothing is
        // sent.
        await SendData(data);
    }

    /// <summary>
    /// Deletes local records that the server reports as removed. Each entry's DeletedId is wrapped
    /// in the id type for its ItemType, and the row with that Id is deleted from the matching
    /// store.
    /// </summary>
    private async Task ProcessDeletedItems(byte[] data)
    {
        var items = CommonLibrary.Processor.Functions.DeserializeTx<List<DeleteItemsModel>>(data);

        // Entries are handled one at a time, in list order, with each delete awaited before the
        // next.
        foreach (var item in items)
        {
            switch (item.ItemType)
            {
                // Removing a session is followed by a full session resync. This happens for every
                // session entry, so a list with three session deletions runs SynchroniseSession
                // three times.
                case ClientServerSyncType.SessionCalendar:
                    var sessionId = new SessionId(item.DeletedId);
                    await _sessionDb.Delete(p => p.Id == sessionId);
                    await _sync.SynchroniseSession();
                    break;
                case ClientServerSyncType.ClassCategory:
                    var classId = new ClassId(item.DeletedId);
                    await _classDb.Delete(p => p.Id == classId);
                    break;
                case ClientServerSyncType.Department:
                    var departmentId = new DepartmentId(item.DeletedId);
                    await _departmentDb.Delete(p => p.Id == departmentId);
                    break;
                case ClientServerSyncType.Subject:
                    var subjectId = new SubjectId(item.DeletedId);
                    await _subjectDb.Delete(p => p.Id == subjectId);
                    break;
                case ClientServerSyncType.User:
                    var userId = new UserId(item.DeletedId);
                    await _userDb.Delete(p => p.Id == userId);
                    break;
                // Moderation exams are the other type that resyncs after a delete, in this case
                // through SynchroniseModerationExamination.
                case ClientServerSyncType.ModeratorExamination:
                    var moderationId = new ExamId(item.DeletedId);
                    await _moderationExamDb.Delete(p => p.Id == moderationId);
                    await _sync.SynchroniseModerationExamination();
                    break;
                case ClientServerSyncType.Examination:
                    var examId = new ExamId(item.DeletedId);
                    await _mainExamDb.Delete(p => p.Id == examId);
                    break;
                case ClientServerSyncType.ClassArm:
                    var classArmId = new ClassArmId(item.DeletedId);
                    await _classArmDb.Delete(p => p.Id == classArmId);
                    break;
                case ClientServerSyncType.ModeratorTeam:
                    var moderatorId = new ModerationTeamId(item.DeletedId);
                    await _moderatorTeamDb.Delete(p => p.Id == moderatorId);
                    break;
                case ClientServerSyncType.Question:
                    var qnsId = new QuestionId(item.DeletedId);
                    await _questionDb.Delete(p => p.Id == qnsId);
                    break;
                case ClientServerSyncType.SchoolFee:
                    var schFeeId = new SchoolFeeId(item.DeletedId);
                    await _schoolFeeDb.Delete(p => p.Id == schFeeId);
                    break;
                case ClientServerSyncType.StudentFees:
                    var studentFeeId = new StudentFeesId(item.DeletedId);
                    await _studentFeeDb.Delete(p => p.Id == studentFeeId);
                    break;
                case ClientServerSyncType.ClassTeacher:
                    var classTeacherId = new ClassTeacherId(item.DeletedId);
                    await _classTeacherDb.Delete(p => p.Id == classTeacherId);
                    break;
                case ClientServerSyncType.UnitMeasurement:
                    var unitId = new UnitId(item.DeletedId);
                    await _unitDb.Delete(p => p.Id == unitId);
                    break;
                case ClientServerSyncType.UnitConverter:
                    var unitConvId = new UnitConversionId(item.DeletedId);
                    await _unitConvDb.Delete(p => p.Id == unitConvId);
                    break;
                // Item types not listed here, for example Term or StaffRole, are passed over with
                // no change.
                case ClientServerSyncType.Items:
                    var itemId = new ItemId(item.DeletedId);
                    await _itemDb.Delete(p => p.Id == itemId);
                    break;
            }
        }

        // Sent once after the whole list is processed, even if no entry matched a case. Any
        // recipient registered for SuccessfulActionModel on the default messenger can then
        // refresh.
        WeakReferenceMessenger.Default.Send(new SuccessfulActionModel { IsActionSuccessful = true });
    }

    /// <summary>
    /// Applies one server message according to its DataType. Some types carry records that are
    /// stored as they arrive. Other types only signal a change and trigger a full pull through a
    /// synchronisation service. Types not listed are ignored.
    /// </summary>
    private async Task ProcessUserSync(WebsocketTransactionModel data)
    {
        // Drops the message when the user has no current session or term. It also drops messages
        // with an empty payload, except for Subject, ClassCategory and Department, where an empty
        // payload means "resync all". For example, an empty NotifyMessage is dropped, while an
        // empty Subject message runs SynchroniseSubject.
        if ((data.SocketByteData.Length == 0 && data.DataType is not (ClientServerSyncType.Subject or ClientServerSyncType.ClassCategory or ClientServerSyncType.Department)) || _sessionVariables.SessionId == SessionId.Empty || _sessionVariables.TermId == TermId.Empty) return;
        
        switch (data.DataType)
        {
            // Turns a server alert into an AlertDisplayModel for whichever recipient is registered
            // on the messenger. Normal maps to Light, Success and Info keep their own styles, and
            // every other value shows as Danger. Notifications cannot be closed by the user, while
            // other messages can.
            case ClientServerSyncType.NotifyMessage:
                var notification = CommonLibrary.Processor.Functions.DeserializeTx<AlertMessageModel>(data.SocketByteData);
                    
                if (notification != null)
                {
                    var model = new AlertDisplayModel
                    {
                        Message = notification.Message,
                        AlertStyle = notification.MessageType switch
                        {
                            AlertMessageModel.MessageAlertEnum.Normal => Radzen.AlertStyle.Light,
                            AlertMessageModel.MessageAlertEnum.Success => Radzen.AlertStyle.Success,
                            AlertMessageModel.MessageAlertEnum.Info => Radzen.AlertStyle.Info,
                            _ => Radzen.AlertStyle.Danger,
                        },
                        AllowClose = !notification.IsNotification,
                        Variant = Radzen.Variant.Filled,
                    };

                    WeakReferenceMessenger.Default.Send(model);
                }
                break;
            // The payload is not read here. It only has to be non-empty to get past the guard
            // above.
            case ClientServerSyncType.SchoolSettings:
                await _sync.SynchroniseSchoolSettings();
                break;
            
            // The session list decides only whether to resync. At least one entry triggers
            // SynchroniseSession, which loads the data itself, and the sent records are not stored
            // directly.
            case ClientServerSyncType.SessionCalendar:
                var session = CommonLibrary.Processor.Functions.DeserializeTx<List<SchoolSessionModel>>(data.SocketByteData);

                if (session is { Count: > 0 })
                {
                    await _sync.SynchroniseSession();
                }
                break;
            
            // Only the first school details record is stored, using a store resolved from the
            // service provider.
            case ClientServerSyncType.Outlet:
                var schoolDetails = CommonLibrary.Processor.Functions.DeserializeTx<List<SchoolDetailsModel>>(data.SocketByteData);

                if (schoolDetails.Count > 0)
                {
                    var db = _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolDetailsModel>>();
                    
                    await db.Update(schoolDetails[0]);
                }
                
                break;
            
            // The payload is the deletion list requested by QueryDeletedItems.
            case ClientServerSyncType.DeleteListItem:
                await ProcessDeletedItems(data.SocketByteData);
                break;
            
            // Handled like SessionCalendar: a non-empty term list triggers a full term resync.
            case ClientServerSyncType.Term:
                var term = CommonLibrary.Processor.Functions.DeserializeTx<List<TermModel>>(data.SocketByteData);

                if (term is { Count: > 0 }) 
                {
                    await _sync.SynchroniseTerm();
                }                
                break;
            
            // This payload is a single role object, not a list.
            case ClientServerSyncType.StaffRole:
                var role = CommonLibrary.Processor.Functions.DeserializeTx<UserRolesModel>(data.SocketByteData);

                if (role != null)
                {
                    var newDb = _serviceProvider.GetRequiredService<ILocalDataAccess<UserRolesModel>>();
                    await newDb.Update(role);
                }
                break;
            
            // An empty payload runs a full subject resync. Otherwise each subject is stored in
            // turn, with every update awaited.
            case ClientServerSyncType.Subject:
                if (data.SocketByteData.Length == 0)
                {
                    await _sync2.SynchroniseSubject();
                }
                else
                {
                    var subjectDb = _serviceProvider.GetRequiredService<ILocalDataAccess<SubjectModel>>();
                    
                    var subject = CommonLibrary.Processor.Functions.DeserializeTx<List<SubjectModel>>(data.SocketByteData);

                    if (subject is { Count: > 0 })
                    {
                        foreach (var o in subject)
                        {
                            await subjectDb.Update(o);
                        }
                    }
                }
                break;
            
            // Class categories and departments follow the same empty-or-list rule as subjects.
            // Their per-item updates, however, are started without being awaited, so this case can
            // finish before they are stored.
            case ClientServerSyncType.ClassCategory:
                if (data.SocketByteData.Length == 0)
                {
                    await _sync2.SynchroniseClass();
                }
                else
                {
                    var categories = CommonLibrary.Processor.Functions.DeserializeTx<List<SchoolClassesModel>>(data.SocketByteData);

                    if (categories is { Count: > 0 })
                    {
                        // Each update is fired separately, and SafeFireAndForget swallows any
                        // exceptions it raises.
                        categories.ForEach(o => _classDb.Update(o).SafeFireAndForget());
                    }
                }
                break;

            case ClientServerSyncType.Department:
                if (data.SocketByteData.Length == 0)
                {
                    await _sync2.SynchroniseDepartment();
                }
                else
                {
                    var departments = CommonLibrary.Processor.Functions.DeserializeTx<List<DepartmentModel>>(data.SocketByteData);

                    if (departments is { Count: > 0 })
                    {
                        departments.ForEach(o => _departmentDb.Update(o).SafeFireAndForget());
                    }
                }
                break;

            // Staff records are also stored with fire-and-forget updates, one per record.
            case ClientServerSyncType.User:
                var users = CommonLibrary.Processor.Functions.DeserializeTx<List<StaffModel>>(data.SocketByteData);
                
                if (users is { Count: > 0 })
                {
                    users.ForEach(o => _userDb.Update(o).SafeFireAndForget());
                }
                break;
            
            // The payload shape depends on the user's role. Teachers receive a list of subject
            // assignments, and every other role receives a single assignment.
            case ClientServerSyncType.UserSubject:

                if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.Teacher))
                {
                    var subjects = CommonLibrary.Processor.Functions.DeserializeTx<List<TeachersSubjectModel>>(data.SocketByteData);

                    if (subjects is { Count: > 0 })
                    {
                        foreach (var o in subjects)
                        {
                            await _teacherSubjectDb.Update(o);
                        }
                    }
                }
                else
                {
                    var subjects = CommonLibrary.Processor.Functions.DeserializeTx<TeachersSubjectModel>(data.SocketByteData);

                    if (subjects != null)
                    {
                        await _teacherSubjectDb.Update(subjects);
                    }
                }

                break;
            
            // A single team record is stored as sent.
            case ClientServerSyncType.ModeratorTeam:
                
                var team = CommonLibrary.Processor.Functions.DeserializeTx<ModerationTeamModel>(data.SocketByteData);

                if (team != null)
                {
                    await _moderatorTeamDb.Update(team);
                }
                break;
            
            // Each moderation exam is handed to ProcessIndividualModerateED without being awaited,
            // so the records are processed concurrently.
            case ClientServerSyncType.ModeratorExamination:
                var examModeration = CommonLibrary.Processor.Functions.DeserializeTx<List<ModerateExamModel>>(data.SocketByteData);

                if (examModeration is { Count: > 0 })
                {
                    examModeration.ForEach(o => ProcessIndividualModerateED(o).SafeFireAndForget());
                }
                break;
            
            // Each examination record is stored in turn, with each update awaited.
            case ClientServerSyncType.Examination:
                var exam = CommonLibrary.Processor.Functions.DeserializeTx<List<EncryptExaminationModel>>(data.SocketByteData);

                if (exam is { Count: > 0 })
                {
                    foreach (var o in exam)
                    {
                        await _mainExamDb.Update(o);
                    }
                }
                break;
            
            // Students are stored first, then a full student resync runs. The resync happens only
            // when the list has at least one student.
            case ClientServerSyncType.StudentDetails:
                var students = CommonLibrary.Processor.Functions.DeserializeTx<List<StudentDetailsModel>>(data.SocketByteData);
                
                if (students is { Count: > 0 })
                {
                    foreach (var o in students)
                    {
                        await _studentDb.Update(o);
                    }
                    
                    await _sync.SynchroniseStudents();
                }
                break;
            
            // Affective and psychomotor lists are stored in turn, then followed by their own full
            // resync, again only when the list is not empty.
            case ClientServerSyncType.Affective:
                var affectiveDb = _serviceProvider.GetRequiredService<ILocalDataAccess<AffectiveTypesModel>>();
                
                var affectives = CommonLibrary.Processor.Functions.DeserializeTx<List<AffectiveTypesModel>>(data.SocketByteData);

                if (affectives is { Count: > 0 })
                {
                    foreach (var o in affectives)
                    {
                        await affectiveDb.Update(o);
                    }
                    
                    await _sync2.SynchroniseAffective();
                }
                break;
            
            case ClientServerSyncType.AffectivePsychomotor:
                var psychomotorDb = _serviceProvider.GetRequiredService<ILocalDataAccess<AffectivePsychMotorModel>>();
                
                var psychomotors = CommonLibrary.Processor.Functions.DeserializeTx<List<AffectivePsychMotorModel>>(data.SocketByteData);

                if (psychomotors is { Count: > 0 })
                {
                    foreach (var o in psychomotors)
                    {
                        await psychomotorDb.Update(o);
                    }
                    await _sync2.SynchronisePsychomotor();
                }
                break;
            
            // From here on the payload is only a trigger: each type runs its matching full resync
            // on _sync2 and does not read the payload.
            case ClientServerSyncType.ClassArm:
                await _sync2.SynchroniseClassArm();
                break;
            
            case ClientServerSyncType.SchoolFee:
                await _sync2.SynchroniseSchoolFees();
                break;

            case ClientServerSyncType.StudentFees:
                await _sync2.SynchroniseStudentFees();
                break;

            // Both Question and ClassTeacher messages run the same two calls: a student resync,
            // then a role resync.
            case ClientServerSyncType.Question:
            case ClientServerSyncType.ClassTeacher:
                await _sync.SynchroniseStudents();
                await _sync.SynchroniseRole();
                break;

            case ClientServerSyncType.UnitMeasurement:
                await _sync2.SynchroniseUnits();
                break;
            
            case ClientServerSyncType.UnitConverter:
                await _sync2.SynchroniseUnitConverter();
                break;
            
            case ClientServerSyncType.Items:
                await _sync2.SynchroniseItems();
                break;
            
            // A stock message refreshes two stores one after the other, stock then stock books.
            case ClientServerSyncType.Stock:
                await _sync2.SynchroniseStock();
                await _sync2.SynchroniseStockBooks();
                break;
            
            case ClientServerSyncType.Sales:
                await _sync2.SynchroniseStudentSales();
                break;
        }
    }
    
    /// <summary>
    /// Hands the moderation exam to the synchronisation service first. It then stores the record
    /// only when the local copy is missing or older.
    /// </summary>
    private async Task ProcessIndividualModerateED(ModerateExamModel o)
    {
        await _sync.ProcessIndividualModerateExam(o);

        // Reads the local copy after the service call, so it sees whatever that call stored.
        var moderator = await _moderationExamDb.SelectOne(p => p.Id == o.Id);

        // For example, if the stored row has LastModified 10:00 and the incoming one 10:05, the
        // row is replaced. With equal times, or a newer stored row, nothing is written.
        if (moderator == null || moderator.LastModified < o.LastModified)
        {
            await _moderationExamDb.Update(o);
        }
    }

    /// <summary>
    /// Sends one UserStartUpSync request for each data type this user may see. Each request carries
    /// the newest LastModified held locally for that type. Types with no case, or hidden by the
    /// user's roles, send nothing, and the requests go out one at a time because each send is
    /// awaited.
    /// </summary>
    public async Task ProcessStartUpCheck()
    {
        // No requests are sent until the user has a current session and term.
        if (_sessionVariables.SessionId == SessionId.Empty || _sessionVariables.TermId == TermId.Empty) return;
        
        // Enum.GetValues returns the values sorted by their underlying numbers, so requests go out
        // in that order.
        var types = Enum.GetValues<ClientServerSyncType>();
        
        foreach (var type in types)
        {
            // Stops sending the rest once there is no socket. A closed socket does not stop the
            // loop, though: SendData just returns false for each remaining request.
            if(_webSocket == null) break;

            // Stays null when a role check fails. In that case nothing is sent for this type.
            ClientServerSyncModel? queryModel = null;

            switch (type)
            {
                case ClientServerSyncType.Outlet:
                    // LastSync returns a record whose LastModified is copied into the request.
                    // When the store has no record, the default value is sent instead.
                    var schoolSettings = await _serviceProvider.GetRequiredService<ILocalDataAccess<SchoolDetailsModel>>().LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = schoolSettings?.LastModified ?? default,
                        SyncType = ClientServerSyncType.Outlet
                    };

                    break;
                case ClientServerSyncType.SessionCalendar:
                    var lastSession = await _sessionDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastSession?.LastModified ?? default,
                        SyncType = ClientServerSyncType.SessionCalendar
                    };
                    
                    break;
                case ClientServerSyncType.Term:
                    var lastTerm = await _serviceProvider.GetRequiredService<ILocalDataAccess<TermModel>>().LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastTerm?.LastModified ?? default,
                        SyncType = ClientServerSyncType.Term
                    };
                    
                    break;
                case ClientServerSyncType.StaffRole:
                    var lastRole = await _roleDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastRole?.LastModified ?? default,
                        SyncType = ClientServerSyncType.StaffRole
                    };
                    
                    break;
                case ClientServerSyncType.Subject:
                    var lastSubject = await _subjectDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastSubject?.LastModified ?? default,
                        SyncType = ClientServerSyncType.Subject
                    };
                    
                    break;
                case ClientServerSyncType.ClassCategory:
                    var lastClass = await _classDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastClass?.LastModified ?? default,
                        SyncType = ClientServerSyncType.ClassCategory
                    };
                    
                    break;
                case ClientServerSyncType.Department:
                    var lastDepartment = await _departmentDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastDepartment?.LastModified ?? default,
                        SyncType = ClientServerSyncType.Department
                    };
                    
                    break;
                case ClientServerSyncType.User:
                    var lastUser = await _userDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastUser?.LastModified ?? default,
                        SyncType = ClientServerSyncType.User
                    };
                    
                    break;
                case ClientServerSyncType.UserSubject:
                    var lastTeacher = await _teacherSubjectDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastTeacher?.LastModified ?? default,
                        SyncType = ClientServerSyncType.UserSubject
                    };
                    
                    break;
                // Moderation teams are requested only by moderators, and moderation exams only by
                // exam moderators.
                case ClientServerSyncType.ModeratorTeam:

                    if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.Moderator))
                    {
                        var lastModerationTeam = await _moderatorTeamDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastModerationTeam?.LastModified ?? default,
                            SyncType = ClientServerSyncType.ModeratorTeam
                        };
                    }
                    
                    break;
                case ClientServerSyncType.ModeratorExamination:
                    if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.ExamModerator))
                    {
                        var lastModerate = await _moderationExamDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastModerate?.LastModified ?? default,
                            SyncType = ClientServerSyncType.ModeratorExamination
                        };
                    }

                    break;
                case ClientServerSyncType.Examination:
                    var lastMainExam = await _mainExamDb.LastSync(p => p.LastModified);

                    queryModel = new ClientServerSyncModel()
                    {
                        LastModified = lastMainExam?.LastModified ?? default,
                        SyncType = ClientServerSyncType.Examination
                    };

                    break;
                
                // StudentAdmin triggers a full student resync when any stored student has a
                // default LastModified. The request for student changes, however, is made only for
                // manager, viewer or class supervisor roles.
                case ClientServerSyncType.StudentDetails:
                    
                    if (_sessionVariables.Roles().Contains(ApplicationRoles.Roles.StudentAdmin))
                    {
                        // A row with the default LastModified has never been stamped. A count
                        // above zero means the local store needs a full pull.
                        var count = await _studentDb.SearchCount(p => p.LastModified == default);

                        if (count > 0)
                        {
                            await _sync.SynchroniseStudents();
                        }
                    }

                    if (_sessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.StudentManager or ApplicationRoles.Roles.StudentViewer or ApplicationRoles.Roles.ClassSupervisor))
                    {
                        var lastStudentDetails = await _studentDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastStudentDetails?.LastModified ?? default,
                            SyncType = ClientServerSyncType.StudentDetails
                        };
                    }
                    
                    break;
                
                // Fee managers and finance users first repair any rows with no timestamp through a
                // full fee resync. Only then do they read the newest timestamp, so the request
                // reflects the repaired data.
                case ClientServerSyncType.SchoolFee:
                    
                    if (_sessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.FacilityManager or ApplicationRoles.Roles.Finance))
                    {
                        var count = await _schoolFeeDb.SearchCount(p => p.LastModified == default);

                        if (count > 0)
                        {
                            await _sync2.SynchroniseSchoolFees();
                        }

                        var lastSchoolFee = await _schoolFeeDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastSchoolFee?.LastModified ?? default,
                            SyncType = ClientServerSyncType.SchoolFee
                        };
                    } 
                    
                    break;
                // The check for unstamped rows and the student fee resync run for every user. Only
                // Finance and Sales roles then send a request.
                case ClientServerSyncType.StudentFees:
                    var studentFeeCount = await _studentFeeDb.SearchCount(p => p.LastModified == default);

                    if (studentFeeCount > 0)
                    {
                        await _sync2.SynchroniseStudentFees();
                    }

                    if (_sessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.Finance or ApplicationRoles.Roles.Sales))
                    {
                        var lastStudentFees = await _studentFeeDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastStudentFees?.LastModified ?? default,
                            SyncType = ClientServerSyncType.StudentFees
                        };
                    }
                    
                    break;
                // The class teacher data follows the same pattern, repair first and then request,
                // for users with the ClassTeacher role.
                case ClientServerSyncType.ClassTeacher:
                    if (_sessionVariables.Roles().Any(p => p == ApplicationRoles.Roles.ClassTeacher))
                    {
                        var count = await _classTeacherDb.SearchCount(p => p.LastModified == default);

                        if (count > 0)
                        {
                            await _sync2.SynchroniseClassTeacher();
                        }
                        
                        var lastClassTeacher = await _classTeacherDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastClassTeacher?.LastModified ?? default,
                            SyncType = ClientServerSyncType.ClassTeacher
                        };
                    }

                    break;
                // The Affective role list includes AffectiveAdmin. The psychomotor list below does
                // not include it.
                case ClientServerSyncType.Affective:
                    if (_sessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.ClassTeacherAdmin or ApplicationRoles.Roles.ResultAdmin or ApplicationRoles.Roles.PsychomotorAdmin or ApplicationRoles.Roles.AffectiveAdmin))
                    {
                        var affectiveDb = _serviceProvider.GetRequiredService<ILocalDataAccess<AffectiveTypesModel>>();
                        
                        var count = await affectiveDb.SearchCount(p => p.LastModified == default);

                        if (count > 0)
                        {
                            await _sync2.SynchroniseAffective();
                        }
                        
                        var lastAffective = await affectiveDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastAffective?.LastModified ?? default,
                            SyncType = ClientServerSyncType.Affective
                        };
                    }

                    break;
                
                case ClientServerSyncType.AffectivePsychomotor:
                    
                    if (_sessionVariables.Roles().Any(p => p is ApplicationRoles.Roles.ClassTeacherAdmin or ApplicationRoles.Roles.ResultAdmin or ApplicationRoles.Roles.PsychomotorAdmin))
                    {
                        var psychomotorDb = _serviceProvider.GetRequiredService<ILocalDataAccess<AffectivePsychMotorModel>>();
                        
                        var count = await psychomotorDb.SearchCount(p => p.LastModified == default);

                        if (count > 0)
                        {
                            await _sync2.SynchronisePsychomotor();
                        }
                        
                        var lastPsycho = await psychomotorDb.LastSync(p => p.LastModified);

                        queryModel = new ClientServerSyncModel()
                        {
                            LastModified = lastPsycho?.LastModified ?? default,
                            SyncType = ClientServerSyncType.AffectivePsychomotor
                        };
                    }

                    break;
                
                // Every other type sends nothing, including those handled only as incoming
                // messages, such as NotifyMessage or Items.
                default:
                    continue;
            }

            // Skips types whose role check left queryModel unset.
            if (queryModel == null) continue;

            // The per-type query is serialized into the payload of a UserStartUpSync message, so
            // the server can tell this request apart from other messages.
            var socketData = new WebsocketTransactionModel()
            {
                DataType = ClientServerSyncType.UserStartUpSync,
                SocketByteData = CommonLibrary.Processor.Functions.SerializeTx(queryModel)
            };

            // The result is not checked. A request that fails to send is not retried during this
            // pass.
            await SendData(socketData);
        }
    }
    
    /// <summary>
    /// Sends one transaction as a single binary message. It returns true once the send completes,
    /// and false if the socket is missing or not open, or if serialization or sending throws.
    /// </summary>
    public async Task<bool> SendData(WebsocketTransactionModel data)
    {
        // Checked before taking the lock. The socket can still close while waiting, in which case
        // SendAsync throws and false is returned.
        if (_webSocket == null || _webSocket.State != WebSocketState.Open) return false;
        
        try
        {
            // Serialization is done before taking the lock, so the lock is held only for the
            // network write.
            var serialized = CommonLibrary.Processor.Functions.SerializeTx(data);
            // The wait has no timeout. A send that never completes would hold up every later
            // sender.
            await _sendLock.WaitAsync();
            try
            {
                // The final-fragment flag is true, so the receiver gets the whole payload as one
                // message.
                await _webSocket?.SendAsync(new ArraySegment<byte>(serialized), WebSocketMessageType.Binary, true, CancellationToken.None)!;
            }
            finally
            {
                // Released in a finally block, so a failed send does not leave later senders
                // blocked.
                _sendLock.Release();
            }

            return true;
        }
        catch (WebSocketException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// False when no socket was ever created, and for any state other than Open, including
    /// Connecting, CloseReceived and Closed.
    /// </summary>
    public bool IsConnected() => _webSocket?.State == WebSocketState.Open;
}
