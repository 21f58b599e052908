/*
 * Raw socket bytes tagged with the kind of data they carry.
 */
namespace CommonLibrary.Models;

public class WebsocketTransactionModel
{
    public ClientServerSyncType DataType { get; set; }
    public byte[] SocketByteData { get; set; } = [];
}
