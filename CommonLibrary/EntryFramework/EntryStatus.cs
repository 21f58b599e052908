/*
 * Two entry states used by ObjectiveQuestionModerationModel.EntryStatus; an unset field holds
 * IsDeleted, the zero value.
 */
namespace CommonLibrary.EntryFramework;

public enum EntryStatus
{
    IsDeleted,
    Reset,
}
