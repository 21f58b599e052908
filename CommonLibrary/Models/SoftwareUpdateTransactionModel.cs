/*
 * Carries raw socket bytes together with a size as an int.
 */
namespace CommonLibrary.Models;

public class SoftwareUpdateTransactionModel
{
    public int Size { get; set; }
    public byte[] SocketByteData { get; set; } = [];
}
