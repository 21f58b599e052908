/*
 * A sale to one student: its lines, a narration, and who posted it and when, under a license.
 */
namespace CommonLibrary.Models;

public record StudentSalesModel
{
    public SalesId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Narration { get; set; } = string.Empty;
    public DateTime Posted { get; set; }
    public UserId PostedBy { get; set; }
    /// <summary>
    /// Lines start as an empty list, not null.
    /// </summary>
    public List<SalesListModel> Sales { get; set; } = [];
    public StudentId StudentId { get; set; }
}
