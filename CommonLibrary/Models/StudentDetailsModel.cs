/*
 * A student's full record: names, birth day, admission and registration numbers, class and arm,
 * session, photo bytes, status, and who added it. Fullname in EnumDisplayExtensions.cs joins its
 * Surname, Firstname and Othernames.
 */
namespace CommonLibrary.Models;

public record StudentDetailsModel
{
    public UserId AddedBy { get; set; }
    public int AdmissionNumber { get; set; }
    public ClassArmId ArmId { get; set; }
    public bool CanWriteExam { get; set; }
    public ClassArmId ClassArmId { get; set; }
    public ClassId ClassId { get; set; }
    public ClassId CurrentClassId { get; set; }
    public DateOnly DateOfBirth { get; set; }
    public string DirectUrl { get; set; } = string.Empty;
    public string Disabled { get; set; } = string.Empty;
    public string Extension { get; set; } = string.Empty;
    public string Firstname { get; set; } = string.Empty;
    public StudentDetailsModel.GenderEnum Gender { get; set; }
    public StudentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public bool Left { get; set; }
    public LicenseId LicenseId { get; set; }
    // TODO ?? MapData(...) — signature unknown, see call sites
    public string Othernames { get; set; } = string.Empty;
    /// <summary>
    /// Raw bytes that start as an empty array, not null.
    /// </summary>
    public byte[] Passport { get; set; } = [];
    public string RegistrationNumber { get; set; } = string.Empty;
    public SessionId SessionId { get; set; }
    public StudentDetailsModel.StatusEnum Status { get; set; }
    public string Surname { get; set; } = string.Empty;
    public UserId UserId { get; set; }

    /// <summary>
    /// Empty is 0 and so the default: a new record's Gender is Empty until set.
    /// </summary>
    public enum GenderEnum
    {
        Empty,
        Male,
        Female,
    }

    /// <summary>
    /// Active is 0, so a record built without setting Status reads as Active.
    /// </summary>
    public enum StatusEnum
    {
        Active,
        Expel,
        Expelled,
        Graduate,
        Graduated,
        Left,
        Suspended,
        Transfer,
        Transferred,
    }
}
