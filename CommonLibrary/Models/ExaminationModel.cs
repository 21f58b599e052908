/*
 * One examination with its name, type, subject and written date, plus its questions as ids that
 * carry their moderation state.
 */
namespace CommonLibrary.Models;

public class ExaminationModel
{
    public string ExaminationName { get; set; } = string.Empty;
    public MainExamModel.ExaminationTypeEnum ExaminationType { get; set; }
    public ExamId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public List<ModerationQuestionIdModel> Questions { get; set; } = [];
    public SubjectId SubjectId { get; set; }
    public DateTime WrittenDate { get; set; }
}
