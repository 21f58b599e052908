/*
 * Pairs one assessment's id with the score posted against it.
 */
namespace CommonLibrary.Models;

public class AssessmentCaPost
{
    public AssessmentId AssessmentId { get; set; }
    public int Score { get; set; }
}
