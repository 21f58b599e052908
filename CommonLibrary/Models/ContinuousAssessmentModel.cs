namespace CommonLibrary.Models;

public class ContinuousAssessmentModel
{
    public string AffectedClasses { get; set; } = string.Empty;
    public AssessmentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public decimal TotalScore { get; set; }
    public string Type { get; set; } = string.Empty;
}
