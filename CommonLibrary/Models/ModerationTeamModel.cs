/*
 * One user's moderation team entry: the class and subject pairs they may access, and their
 * subjects.
 */
namespace CommonLibrary.Models;

public class ModerationTeamModel
{
    public List<ClassSubjectModel> Access { get; set; } = [];
    public ModerationTeamId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public List<TeacherSubject> Subjects { get; set; } = [];
    public UserId UserId { get; set; }
}
