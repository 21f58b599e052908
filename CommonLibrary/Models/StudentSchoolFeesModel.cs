/*
 * A student's payment toward a school fee, tied to the fee by SchoolFeeId and to a session and
 * term, with amount, narration, a file name and URL, and who added it.
 */
namespace CommonLibrary.Models;

public record StudentSchoolFeesModel
{
    public UserId AddedBy { get; set; }
    /// <summary>
    /// Decimal, like the Fee it is paid against in SchoolFeeModel.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
    public string DirectUrl { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public StudentFeesId Id { get; set; }
    public bool IsDeveloper { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Narration { get; set; } = string.Empty;
    public SchoolFeeId SchoolFeeId { get; set; }
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public TermId TermId { get; set; }
}
