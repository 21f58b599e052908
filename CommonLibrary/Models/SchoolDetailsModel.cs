/*
 * A school's profile record: name, motto, address, lists of emails, phones and logos, an int id, a
 * license and a last-modified time.
 */
namespace CommonLibrary.Models;

public class SchoolDetailsModel
{
    public string Address { get; set; } = string.Empty;
    public List<string> Emails { get; set; } = [];
    public int Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public List<SchoolLogo> Logos { get; set; } = [];
    public string Motto { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<string> Phones { get; set; } = [];
}
