namespace CommonLibrary.Models;

public class ResultSummaryDto
{
    public ClassId ClassId { get; set; }
    public string Generated { get; set; } = string.Empty;
    public UserId GeneratedBy { get; set; }
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
}
