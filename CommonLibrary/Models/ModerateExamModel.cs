/*
 * Record holding an examination through moderation: who added it and when, where it sits (class,
 * arm, subject, session, term and license), its moderator, its objective and theory questions, and
 * whether it is encrypted along with its password.
 */
namespace CommonLibrary.Models;

public record ModerateExamModel
{
    public UserId AddedBy { get; set; }
    public DateTime AddedDate { get; set; }
    public ClassArmId ClassArmId { get; set; }
    public ClassId ClassId { get; set; }
    /// <summary>
    /// A plain string, kept alongside the UserId in AddedBy.
    /// </summary>
    public string CreatedBy { get; set; } = string.Empty;
    public bool EncryptExam { get; set; }
    public string EncryptedExamPw { get; set; } = string.Empty;
    public string ExaminationName { get; set; } = string.Empty;
    public MainExamModel.ExaminationTypeEnum ExaminationType { get; set; }
    public ExamId Id { get; set; }
    public bool IsSentForModeration { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public UserId Moderator { get; set; }
    public LicenseId LicenseId { get; set; }
    /// <summary>
    /// Both question lists start empty, never null.
    /// </summary>
    public List<ObjectiveQuestionModerationModel> ObjectiveQuestions { get; set; } = [];
    public SessionId SessionId { get; set; }
    public SubjectId SubjectId { get; set; }
    public string SubjectName { get; set; } = string.Empty;
    public TermId TermId { get; set; }
    public string TheoryQuestionInstructions { get; set; } = string.Empty;
    public List<TheoryQuestionModerationModel> TheoryQuestions { get; set; } = [];
    public TimeOnly TotalTime { get; set; }
}
