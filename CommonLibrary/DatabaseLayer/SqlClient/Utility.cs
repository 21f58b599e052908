/*
 * Enum whose single named value, Insertion, is the type of
 * ObjectiveQuestionModerationModel.Direction.
 */
namespace CommonLibrary.DatabaseLayer.SqlClient;

public enum Utility
{
    Insertion,
}
