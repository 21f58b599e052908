/*
 * Pairs a class with a subject, as one entry of a teacher's list.
 */
namespace CommonLibrary.Models;

public class TeacherSubject
{
    public ClassId ClassId { get; set; }
    public SubjectId SubjectId { get; set; }
}
