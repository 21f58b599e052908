/*
 * Record carrying one student's registration details: names, birth date, class, arm, status,
 * gender and registration number. Its string and byte-array members start empty rather than null,
 * so readers can use them without null checks.
 */
namespace CommonLibrary.Models;

public record AddStudentDto
{
    public UserId AddedBy { get; set; }
    public bool CanWriteExam { get; set; }
    public ClassArmId ClassArmId { get; set; }
    public ClassId CurrentClassId { get; set; }
    public DateOnly DateOfBirth { get; set; }
    public string Extension { get; set; } = string.Empty;
    public string Firstname { get; set; } = string.Empty;
    public StudentDetailsModel.GenderEnum Gender { get; set; }
    public StudentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Othernames { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so a student with no passport bytes carries zero-length data
    /// rather than null.
    /// </summary>
    public byte[] Passport { get; set; } = [];
    public DateTime RegistrationDate { get; set; }
    public string RegistrationNumber { get; set; } = string.Empty;
    public StudentDetailsModel.StatusEnum Status { get; set; }
    public string Surname { get; set; } = string.Empty;
}
