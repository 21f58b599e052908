/*
 * Asks about a list of exams for one user in one session and term.
 */
namespace CommonLibrary.Models;

public class ExamQueryModel
{
    public List<ExamId> ExamIds { get; set; } = [];
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
    public UserId UserId { get; set; }
}
