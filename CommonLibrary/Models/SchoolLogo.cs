/*
 * One school logo, given only by the URL it is reached at.
 */
namespace CommonLibrary.Models;

public class SchoolLogo
{
    public string DirectUrl { get; set; } = string.Empty;
}
