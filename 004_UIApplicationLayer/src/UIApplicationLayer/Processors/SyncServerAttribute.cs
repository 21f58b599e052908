using CommonLibrary.Models.ApplicationRoles;

namespace UIApplicationLayer.Processors;

/// <summary>
/// Marks the class whose [SyncServer] methods describe ClientServerSynchronise.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ClientToServerSyncAttribute : Attribute;

/// <summary>
/// One synchronised model: the server's controller and route, the roles that upload local changes, and the roles that download.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class SyncServerAttribute<T>(string controller, string action, Roles[] uploadRoles, params Roles[] downloadRoles) : Attribute
{
    public string Controller { get; } = controller;
    public string Action { get; } = action;
    public Roles[] UploadRoles { get; } = uploadRoles;
    public Roles[] DownloadRoles { get; } = downloadRoles;
}
