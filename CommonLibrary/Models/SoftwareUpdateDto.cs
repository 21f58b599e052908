/*
 * Names an update file and gives its size as an int.
 */
namespace CommonLibrary.Models;

public class SoftwareUpdateDto
{
    public string Filename { get; set; } = string.Empty;
    public int Size { get; set; }
}
