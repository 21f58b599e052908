/*
 * A question under moderation, extending the moderation id model with a selection flag, the action
 * taken, and the teacher's, proposed and question payloads as text.
 */
namespace CommonLibrary.Models;

public record TheoryQuestionModerationModel : ModerationQuestionIdModel
{
    public bool IsSelected { get; set; }
    public CommonLibrary.Enums.ModerationAction ModerationAction { get; set; }
    public string ProposeHodModel { get; set; } = string.Empty;
    public string TeacherModel { get; set; } = string.Empty;
    public string TheoryQuestionModels { get; set; } = string.Empty;
}
