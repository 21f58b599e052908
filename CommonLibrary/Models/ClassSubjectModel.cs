/*
 * Pairs a class with a subject; ModerationTeamModel.Access holds a list of these.
 */
namespace CommonLibrary.Models;

public class ClassSubjectModel
{
    public ClassId ClassId { get; set; }
    public SubjectId SubjectId { get; set; }
}
