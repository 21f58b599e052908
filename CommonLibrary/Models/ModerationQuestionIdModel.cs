namespace CommonLibrary.Models;

/// <summary>A question of an exam and its moderation (the objective and theory question records of an exam extend it).</summary>
public record ModerationQuestionIdModel
{
    public string Comment { get; set; } = string.Empty;
    public bool HasDependent { get; set; }
    public bool IsAccepted { get; set; }
    public bool IsModerated { get; set; }
    public QuestionId QuestionId { get; set; }
}
