/*
 * Three moderation outcomes used by ObjectiveQuestionModerationModel; an unset ModerationAction
 * holds IsAccepted, the zero value.
 */
namespace CommonLibrary.Enums;

public enum ModerationAction
{
    IsAccepted,
    IsRejected,
    IsUnmoderated,
}
