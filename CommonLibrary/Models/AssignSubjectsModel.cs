/*
 * Assigns a list of subjects to one student in a class, session and term; the list starts empty.
 */
namespace CommonLibrary.Models;

public class AssignSubjectsModel
{
    public ClassId ClassId { get; set; }
    public int Id { get; set; }
    public SessionId SessionId { get; set; }
    public StudentId StudentId { get; set; }
    public List<SubjectId> SubjectList { get; set; } = [];
    public TermId TermId { get; set; }
}
