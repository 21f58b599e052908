namespace CommonLibrary.Models;

public record TheoryQuestionModerationModel
{
    public string Comment { get; set; } = string.Empty;
    public bool HasDependent { get; set; }
    public bool IsAccepted { get; set; }
    public bool IsModerated { get; set; }
    public bool IsSelected { get; set; }
    public CommonLibrary.Enums.ModerationAction ModerationAction { get; set; }
    public string ProposeHodModel { get; set; } = string.Empty;
    public QuestionId QuestionId { get; set; }
    public string TeacherModel { get; set; } = string.Empty;
    public string TheoryQuestionModels { get; set; } = string.Empty;
}
