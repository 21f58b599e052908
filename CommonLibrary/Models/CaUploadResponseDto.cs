/*
 * Result of a score upload for one class and subject, holding former and uploaded
 * StudentAssessmentModel lists; both lists start empty.
 */
namespace CommonLibrary.Models;

public class CaUploadResponseDto
{
    public ClassId ClassId { get; set; }
    public List<StudentAssessmentModel> FormerAssessment { get; set; } = [];
    public SubjectId SubjectId { get; set; }
    public List<StudentAssessmentModel> UploadedAssessment { get; set; } = [];
}
