namespace CommonLibrary.Models;

public record StaffModel : CommonUserModel
{
    public StaffModel.UserCategory Category { get; set; }
    public string DbName { get; set; } = string.Empty;
    public string DbPassword { get; set; } = string.Empty;
    public StudentDetailsModel.GenderEnum Gender { get; set; }
    public bool IsAccountActive { get; set; }
    public bool IsPasswordReset { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateTime RegistrationDate { get; set; }
    public string Telephone { get; set; } = string.Empty;

    public enum Sex
    {
        None,
    }

    public enum UserCategory
    {
        None,
    }
}
