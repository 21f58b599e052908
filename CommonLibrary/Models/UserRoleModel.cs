/*
 * Pairs a license with a role number.
 */
namespace CommonLibrary.Models;

public class UserRoleModel
{
    public LicenseId LicenseId { get; set; }
    public int RoleId { get; set; }
}
