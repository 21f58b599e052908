/*
 * A student's assessments for one class, session and term, held as one entry per subject, each
 * with its posted assessments.
 */
namespace CommonLibrary.Models;

public record StudentAssessmentModel
{
    public ClassId ClassId { get; set; }
    public StudentAssessmentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public List<SubjectAssessmentModel> SubjectsAssessment { get; set; } = [];
    public TermId TermId { get; set; }
}
