/*
 * The subjects a student takes in one class, arm, session and term, held as a list of subject ids
 * that starts empty.
 */
namespace CommonLibrary.Models;

public record StudentSubjectModel
{
    public int AdmissionNumber { get; set; }
    public ClassArmId ArmId { get; set; }
    public ClassId ClassId { get; set; }
    public StudentSubjectId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public List<SubjectId> SubjectList { get; set; } = [];
    public TermId TermId { get; set; }
}
