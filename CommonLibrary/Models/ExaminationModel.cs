namespace CommonLibrary.Models;

public class ExaminationModel
{
    public string ExaminationName { get; set; } = string.Empty;
    public MainExamModel.ExaminationTypeEnum ExaminationType { get; set; }
    public ExamId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public string Questions { get; set; } = string.Empty;
    public SubjectId SubjectId { get; set; }
    public DateTime WrittenDate { get; set; }
}
