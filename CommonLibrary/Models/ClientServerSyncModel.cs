/*
 * A sync type paired with the time of its last change.
 */
namespace CommonLibrary.Models;

public class ClientServerSyncModel
{
    public DateTimeOffset LastModified { get; set; }
    public ClientServerSyncType SyncType { get; set; }
}
