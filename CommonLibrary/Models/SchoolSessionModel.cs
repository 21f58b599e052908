/*
 * An academic session: its name, start and end days, whether it is the active one, and its
 * license.
 */
namespace CommonLibrary.Models;

public record SchoolSessionModel
{
    public SessionId Id { get; set; }
    public bool IsSessionActive { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateOnly SessionEnd { get; set; }
    public string SessionName { get; set; } = string.Empty;
    public DateOnly SessionStart { get; set; }
}
