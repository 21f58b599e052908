/*
 * A school's license: its id, admin user, school name and active flag.
 */
namespace CommonLibrary.Models;

public class LicenseModel
{
    public UserId AdminId { get; set; }
    public LicenseId Id { get; set; }
    public bool IsActive { get; set; }
    public string SchoolName { get; set; } = string.Empty;
}
