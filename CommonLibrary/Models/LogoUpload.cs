/*
 * Logo bytes with their extension string and a random Guid.
 */
namespace CommonLibrary.Models;

public class LogoUpload
{
    public string Extension { get; set; } = string.Empty;
    public byte[] Logo { get; set; } = [];
    public Guid RandomId { get; set; }
}
