namespace CommonLibrary.Models;

public class AssessmentCaPost
{
    public AssessmentId AssessmentId { get; set; }
    public decimal Score { get; set; }
}
