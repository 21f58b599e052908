/*
 * Record assigning a teacher, by UserId, to a class and class arm for one session and term, within
 * a license, with the time it was posted.
 */
namespace CommonLibrary.Models;

public class ClassTeacherModel
{
    public ClassArmId ClassArmId { get; set; }
    public ClassId ClassId { get; set; }
    public ClassTeacherId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public DateTime Posted { get; set; }
    public SessionId SessionId { get; set; }
    public UserId TeacherId { get; set; }
    public TermId TermId { get; set; }
}
