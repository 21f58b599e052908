/*
 * The roles a user holds under a license; it carries both an Id and a UserId typed UserId.
 */
namespace CommonLibrary.Models;

public class UserRolesModel
{
    public UserId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public List<CommonLibrary.Models.ApplicationRoles.Roles> Roles { get; set; } = [];
    public UserId UserId { get; set; }
}
