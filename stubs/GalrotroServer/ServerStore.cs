// Part of the stand-in for the Galrotro server (see README): its records, kept in one LiteDB file.
using System.Security.Cryptography;
using System.Text;
using CommonLibrary.Models;
using CommonLibrary.Models.ApplicationRoles;
using CommonLibrary.Processor;
using LiteDB;

namespace GalrotroServer;

/// <summary>A token the server issued: the bearer token or the refresh token of a signed-in user.</summary>
public class IssuedToken
{
    public string Id { get; set; } = string.Empty;
    public bool IsRefresh { get; set; }
    public UserId UserId { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateTimeOffset Expires { get; set; }
}

public sealed partial class ServerStore : IDisposable
{
    private readonly IConfiguration _settings;

    public ServerStore(IConfiguration configuration)
    {
        IdMapping.RegisterLiteDbIds();
        _settings = configuration.GetSection("Galrotro");
        Database = new LiteDatabase(new ConnectionString { Filename = _settings["Database"] ?? "galrotro-server.db", Connection = ConnectionType.Shared });
        Seed();
    }

    public LiteDatabase Database { get; }

    public LicenseId SchoolLicense => new(Guid.Parse(_settings["School:LicenseId"]!));
    public string SchoolName => _settings["School:Name"]!;
    public TimeSpan TokenLifetime => TimeSpan.FromMinutes(_settings.GetValue("TokenMinutes", 30));
    public TimeSpan RefreshLifetime => TimeSpan.FromDays(_settings.GetValue("RefreshDays", 7));
    public IConfigurationSection Software => _settings.GetSection("Software");

    public ILiteCollection<StaffModel> Staff => Database.GetCollection<StaffModel>("Users");
    public ILiteCollection<UserRolesModel> Roles => Database.GetCollection<UserRolesModel>("Permissions");
    public ILiteCollection<IssuedToken> Tokens => Database.GetCollection<IssuedToken>("Tokens");
    public ILiteCollection<SchoolSettingsModel> Settings => Database.GetCollection<SchoolSettingsModel>("Settings");

    public static string Hash(string password)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

    public UserSignedInResponseModel IssueTokens(UserId userId, LicenseId licenseId)
    {
        var now = DateTimeOffset.UtcNow;
        var jwt = new IssuedToken { Id = RandomToken(), UserId = userId, LicenseId = licenseId, Expires = now + TokenLifetime };
        var refresh = new IssuedToken { Id = RandomToken(), IsRefresh = true, UserId = userId, LicenseId = licenseId, Expires = now + RefreshLifetime };
        Tokens.Insert(jwt);
        Tokens.Insert(refresh);
        return new UserSignedInResponseModel { JwtToken = jwt.Id, RefreshToken = refresh.Id, RefreshExpired = refresh.Expires, LicenseId = licenseId };
    }

    private static string RandomToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>One school and its administrator, from the settings, on the first start.</summary>
    private void Seed()
    {
        var admin = _settings.GetSection("Administrator");
        var adminId = new UserId(Guid.Parse(admin["Id"]!));
        if (Staff.FindById(new BsonValue(adminId.Value)) is not null)
            return;

        Staff.Insert(new StaffModel
        {
            Id = adminId,
            LicenseId = SchoolLicense,
            Email = admin["Email"]!.ToLowerInvariant(),
            Password = Hash(admin["Password"]!),
            Firstname = admin["Firstname"] ?? string.Empty,
            Lastname = admin["Lastname"] ?? string.Empty,
            DbName = admin["DbName"]!,
            DbPassword = admin["DbPassword"]!,
            IsAccountActive = true,
            RegistrationDate = DateTime.UtcNow,
            LastModified = DateTimeOffset.UtcNow
        });
        Roles.Insert(new UserRolesModel { Id = adminId, UserId = adminId, LicenseId = SchoolLicense, Roles = [.. System.Enum.GetValues<Roles>()], LastModified = DateTimeOffset.UtcNow });
        Settings.Insert(new SchoolSettingsModel { LicenseId = SchoolLicense, MaximumCaPerTerm = 3, MaximumExamPerTerm = 1 });
    }

    public void Dispose() => Database.Dispose();
}
