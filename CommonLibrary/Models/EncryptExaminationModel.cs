/*
 * Holds a whole examination: its class, subject, session, term and license ids, its name and type,
 * its status flags, its total time and both question lists, plus encryption and approval fields.
 * It repeats every member of ExamCommonModel without inheriting from it, so a change to one class
 * is not carried to the other.
 */
namespace CommonLibrary.Models;

public class EncryptExaminationModel
{
    public string ApprovalType { get; set; } = string.Empty;
    public string EncryptedId { get; set; } = string.Empty;
    /// <summary>
    /// A single string, not a list, unlike the two question lists in this class.
    /// </summary>
    public string ExaminationModerationTeamModels { get; set; } = string.Empty;
    public bool HasDecrypt { get; set; }
    public ExamId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public int TotalNumberOfObjectivesToSetFor { get; set; }
    public ClassId ClassId { get; set; }
    public string ExaminationName { get; set; } = string.Empty;
    public MainExamModel.ExaminationTypeEnum ExaminationType { get; set; }
    public bool IsActivated { get; set; }
    public bool IsDownloaded { get; set; }
    public bool IsWritten { get; set; }
    public LicenseId LicenseId { get; set; }
    public List<ObjectiveQuestionModerationModel> ObjectiveQuestions { get; set; } = [];
    public SessionId SessionId { get; set; }
    public SubjectId SubjectId { get; set; }
    public TermId TermId { get; set; }
    public string TheoryQuestionInstructions { get; set; } = string.Empty;
    public List<TheoryQuestionModerationModel> TheoryQuestions { get; set; } = [];
    /// <summary>
    /// TimeOnly holds only values below 24 hours, so TotalTime can never reach or pass that.
    /// </summary>
    public TimeOnly TotalTime { get; set; }
}
