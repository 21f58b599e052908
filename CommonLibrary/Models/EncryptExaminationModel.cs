namespace CommonLibrary.Models;

public class EncryptExaminationModel
{
    public string ApprovalType { get; set; } = string.Empty;
    public string EncryptedId { get; set; } = string.Empty;
    public string ExaminationModerationTeamModels { get; set; } = string.Empty;
    public bool HasDecrypt { get; set; }
    public ExamId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public int TotalNumberOfObjectivesToSetFor { get; set; }
}
