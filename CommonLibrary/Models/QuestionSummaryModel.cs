/*
 * A question total for one class, subject and term, held as a string.
 */
namespace CommonLibrary.Models;

public class QuestionSummaryModel
{
    public ClassId ClassId { get; set; }
    public SubjectId SubjectId { get; set; }
    public TermId TermId { get; set; }
    public string TotalQuestion { get; set; } = string.Empty;
}
