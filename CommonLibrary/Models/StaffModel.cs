/*
 * A staff member's record, extending the common user model with category, gender, telephone,
 * account flags, registration time and per-user database name and password. Its enums feed the
 * display-name helpers.
 */
using System.ComponentModel.DataAnnotations;

namespace CommonLibrary.Models;

public record StaffModel : CommonUserModel
{
    public StaffModel.UserCategory Category { get; set; }
    public string DbName { get; set; } = string.Empty;
    public string DbPassword { get; set; } = string.Empty;
    public Sex Gender { get; set; }
    public bool IsAccountActive { get; set; }
    public bool IsPasswordReset { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateTime RegistrationDate { get; set; }
    public string Telephone { get; set; } = string.Empty;

    /// <summary>
    /// None is 0 and so the default; a new record has no sex chosen until set.
    /// </summary>
    public enum Sex
    {
        None,
        Male,
        Female,
    }

    /// <summary>
    /// DisplayName() gives "Teaching Staff" for Teaching; None, without an attribute, gives "None".
    /// </summary>
    public enum UserCategory
    {
        None,
        [Display(Name = "Teaching Staff")]
        Teaching,
        [Display(Name = "Non-Teaching Staff")]
        NonTeaching,
    }
}
