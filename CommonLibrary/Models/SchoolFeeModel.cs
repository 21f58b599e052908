/*
 * Describes a fee set for one session and term: its amount and description, the classes and arms
 * it covers, who added it, and whether it may be paid in parts.
 */
namespace CommonLibrary.Models;

public record SchoolFeeModel
{
    public bool AcceptPartPayment { get; set; }
    public UserId AddedBy { get; set; }
    public List<ClassArmId> Arms { get; set; } = [];
    public List<ClassId> Classes { get; set; } = [];
    public DateTime Date { get; set; }
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Decimal, so fee sums add without binary rounding.
    /// </summary>
    public decimal Fee { get; set; }
    public SchoolFeeId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
}
