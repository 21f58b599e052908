/*
 * One subject's assessments, with who posted them and when.
 */
namespace CommonLibrary.Models;

public class SubjectAssessmentModel
{
    public List<AssessmentCaPost> Assessments { get; set; } = [];
    public DateTime Posted { get; set; }
    public UserId PostedBy { get; set; }
    public SubjectId SubjectId { get; set; }
}
