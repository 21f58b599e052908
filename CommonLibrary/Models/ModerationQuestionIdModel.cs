namespace CommonLibrary.Models;

public class ModerationQuestionIdModel
{
    public string Comment { get; set; } = string.Empty;
    public bool IsAccepted { get; set; }
    public bool IsModerated { get; set; }
    public QuestionId QuestionId { get; set; }
}
