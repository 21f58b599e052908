/*
 * Gives an update's version and the URL it is reached at.
 */
namespace CommonLibrary.Models;

public class SoftwareUpdateModel
{
    public string DirectUrl { get; set; } = string.Empty;
    public Version Version { get; set; }
}
