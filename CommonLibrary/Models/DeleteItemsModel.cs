/*
 * Names one deleted item by Guid and the sync type it belongs to.
 */
namespace CommonLibrary.Models;

public class DeleteItemsModel
{
    public Guid DeletedId { get; set; }
    public ClientServerSyncType ItemType { get; set; }
}
