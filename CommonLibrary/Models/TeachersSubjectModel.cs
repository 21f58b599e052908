namespace CommonLibrary.Models;

/// <summary>
/// A teacher's subjects for a session and term, as a list of class and subject pairs, beside a
/// single ClassId and SubjectId of its own; its Id is an int.
/// </summary>
public record TeachersSubjectModel
{
    public DateTime Added { get; set; }
    public ClassId ClassId { get; set; }
    public int Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public SessionId SessionId { get; set; }
    public SubjectId SubjectId { get; set; }
    public List<TeacherSubject> Subjects { get; set; } = [];
    public UserId TeacherId { get; set; }
    public TermId TermId { get; set; }
}
