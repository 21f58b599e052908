using CommonLibrary.Models;
using CommonLibrary.Processor;
using Galrotro.Desktop.DataAccess;
using Galrotro.Desktop.Processors;
using GalrotroServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using LiteDB.Async;
using UIApplicationLayer;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Interfaces;
using UIApplicationLayer.Processors;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galrotro.Tests;

/// <summary>
/// The server stand-in on a free port of 127.0.0.1 and the program's services joined as Program.cs joins them,
/// with the program's folders in one temporary document root.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
    /// <summary>
    /// Keyed by process id, so separate test processes never share database or preview files.
    /// </summary>
    public static readonly string DocumentRoot = Path.Combine(Path.GetTempPath(), $"galrotro-tests-{Environment.ProcessId}");

    /// <summary>
    /// Runs before any member is used, so every test points the program's static folders at the
    /// temporary root.
    /// </summary>
    static TestHost()
    {
        Functions.DocumentRoot = DocumentRoot;
        Functions.DatabaseDirectory = Path.Combine(DocumentRoot, "Database");
        Functions.PreviewDirectory = Path.Combine(DocumentRoot, "PreviewDir");
        Directory.CreateDirectory(Functions.DatabaseDirectory);
        Directory.CreateDirectory(Functions.PreviewDirectory);
    }

    private TestHost(WebApplication server, string serverUrl, ServiceProvider services)
    {
        Server = server;
        ServerUrl = serverUrl;
        Services = services;
    }

    public WebApplication Server { get; }
    public string ServerUrl { get; }
    public ServiceProvider Services { get; }
    public IConfiguration ServerSettings => Server.Services.GetRequiredService<IConfiguration>().GetSection("Galrotro");
    public UserId AdminId => new(Guid.Parse(ServerSettings["Administrator:Id"]!));
    public LicenseId SchoolLicense => new(Guid.Parse(ServerSettings["School:LicenseId"]!));

    public static async Task<TestHost> StartAsync()
    {
        // Runs before the .db files are deleted below, as DisposeAsync does before deleting the
        // credentials.
        new GetUserDb().Disposed();
        // Each test starts with no saved credentials, as a fresh install would.
        SecureCredentials.DeleteData();
        foreach (var file in Directory.GetFiles(Functions.DatabaseDirectory, "*.db").Concat(Directory.GetFiles(Functions.PreviewDirectory)))
            File.Delete(file);

        // Port 0 makes the OS pick a free port. Each test also gets a server database file of its
        // own.
        var server = GalrotroServerApp.Create(["--urls", "http://127.0.0.1:0", "--Galrotro:Database", Path.Combine(DocumentRoot, $"server-{Guid.NewGuid():N}.db")]);
        await server.StartAsync();
        // The real address is known only after StartAsync binds the port.
        var serverUrl = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

        var services = new ServiceCollection();
        // Points the client services at this server instead of a configured one.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ServerUrl"] = serverUrl }).Build());
        services.AddLogging();
        services.RegisterAllServices();
        services.AddScoped<IDownloader, DownloadDialog>();
        services.AddScoped<IUserDb, GetUserDb>();
        services.RegisterDbApplicationServices();
        services.AddSingleton<ApplicationStartUp>();
        services.AddTransient<IAppUpdater, AppUpdater>();
        return new TestHost(server, serverUrl, services.BuildServiceProvider());
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// What a login that passed the licence check leaves behind: the saved credentials and the user's local
    /// database holding the user, the licence, the roles and the tokens (the records the server holds for the administrator).
    /// </summary>
    public async Task SignedInStateAsync()
    {
        var admin = ServerSettings.GetSection("Administrator");
        // A real login against the server, so the tokens are ones it accepts.
        var signIn = await Get<IHttpClientService>().HttpClientQuery<QueryMessage>(new StaffModel { Email = admin["Email"]!, Password = admin["Password"]! }, "Login", "Login", CancellationToken.None);
        // The tokens arrive as JSON inside the message text.
        var tokens = JsonSerializer.Deserialize<UserSignedInResponseModel>(signIn.Message)!;
        SecureCredentials.EncryptData(new SecureStorageModel { UserId = AdminId, DatabaseName = admin["DbName"]!, DatabasePassword = admin["DbPassword"]! });

        await Get<ILocalDataAccess<StaffModel>>().Update(new StaffModel
        {
            Id = AdminId, LicenseId = SchoolLicense, Email = admin["Email"]!, Firstname = admin["Firstname"]!, Lastname = admin["Lastname"]!,
            DbName = admin["DbName"]!, DbPassword = admin["DbPassword"]!, IsAccountActive = true
        });
        await Get<ILocalDataAccess<LicenseModel>>().Update(new LicenseModel { Id = SchoolLicense, AdminId = AdminId, SchoolName = ServerSettings["School:Name"]!, IsActive = true });
        await Get<ILocalDataAccess<RefreshTokenModel>>().Update(new RefreshTokenModel
        {
            Id = RefreshTokenId.New(), UserId = AdminId, LicenseId = SchoolLicense, JwtToken = tokens.JwtToken, RefreshToken = tokens.RefreshToken, Expired = tokens.RefreshExpired
        });
        // One roles record per user, keyed by the user's id, granting every role.
        await Get<ILocalDataAccess<UserRolesModel>>().Update(new UserRolesModel { Id = AdminId, UserId = AdminId, LicenseId = SchoolLicense, Roles = [.. System.Enum.GetValues<ApplicationRoles.Roles>()] });
    }

    public ServerStore Store => Server.Services.GetRequiredService<ServerStore>();

    /// <summary>The session that a login leaves, on the state that <see cref="SignedInStateAsync"/> builds.</summary>
    public async Task<UserLocalData> SignedInSessionAsync()
    {
        await SignedInStateAsync();
        var tokens = (await Get<ILocalDataAccess<RefreshTokenModel>>().SelectOne(p => p.UserId == AdminId))!;
        return Session(Get<UserLocalData>(), tokens.JwtToken, tokens.RefreshToken);
    }

    /// <summary>
    /// Another program instance of the same school, signed in with its own tokens, with a local database of its own in memory
    /// (the program keeps one local database a process).
    /// </summary>
    public async Task<ServiceProvider> SecondClientAsync()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ServerUrl"] = ServerUrl }).Build());
        services.AddLogging();
        services.RegisterAllServices();
        // An in-memory database, because the program keeps one local database per process and the
        // first client already holds it.
        services.AddSingleton<IUserDb>(new MemoryUserDb());
        services.RegisterDbApplicationServices();
        var client = services.BuildServiceProvider();

        var admin = ServerSettings.GetSection("Administrator");
        var signIn = await client.GetRequiredService<IHttpClientService>().HttpClientQuery<QueryMessage>(new StaffModel { Email = admin["Email"]!, Password = admin["Password"]! }, "Login", "Login", CancellationToken.None);
        var tokens = JsonSerializer.Deserialize<UserSignedInResponseModel>(signIn.Message)!;
        Session(client.GetRequiredService<UserLocalData>(), tokens.JwtToken, tokens.RefreshToken);
        return client;
    }

    private UserLocalData Session(UserLocalData session, string jwtToken, string refreshToken)
    {
        session.UserId = AdminId;
        session.LicenseId = SchoolLicense;
        session.JwtToken = jwtToken;
        session.RefreshToken = refreshToken;
        session.IsLoggedIn = true;
        session.Roles(System.Enum.GetValues<ApplicationRoles.Roles>());
        return session;
    }

    private sealed class MemoryUserDb : IUserDb
    {
        /// <summary>
        /// Disposing the async wrapper also disposes the LiteDatabase inside it.
        /// </summary>
        private readonly LiteDatabaseAsync _db = new(new LiteDB.LiteDatabase(new MemoryStream()), disposeDatabase: true);

        public ILiteDatabaseAsync Database() => _db;

        public void Disposed() => _db.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        Get<UserLocalData>().IsLoggedIn = false;
        // A start-up sync still running in the background (the program starts them without waiting) ends before the
        // next test opens its local database: this one waits for it, and for the lock it holds.
        if (SecureCredentials.GetData() is not null)
            await Get<IClientServerSynchronization>().StartUpSync();
        // The pages of this run stop hearing messages: the next test is another run of the program, with another database.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Reset();
        // Client services go first; the server is stopped last, so nothing is still calling it
        // when it goes down.
        await Services.DisposeAsync();
        new GetUserDb().Disposed();
        SecureCredentials.DeleteData();
        await Server.StopAsync();
        await Server.DisposeAsync();
    }
}
