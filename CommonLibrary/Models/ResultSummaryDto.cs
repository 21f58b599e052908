/*
 * Records who generated results for a class in a session and term, and when.
 */
namespace CommonLibrary.Models;

public class ResultSummaryDto
{
    public ClassId ClassId { get; set; }
    public DateTime Generated { get; set; }
    public UserId GeneratedBy { get; set; }
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
}
