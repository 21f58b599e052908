/*
 * A school term: its name, whether it is active, and its license.
 */
namespace CommonLibrary.Models;

public class TermModel
{
    public TermId Id { get; set; }
    public bool IsActive { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string TermName { get; set; } = string.Empty;
}
