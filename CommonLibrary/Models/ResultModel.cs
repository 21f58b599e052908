/*
 * Identifies one student's result for a class, session and term.
 */
namespace CommonLibrary.Models;

public class ResultModel
{
    public ClassId ClassId { get; set; }
    public ResultId Id { get; set; }
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public TermId TermId { get; set; }
}
