/*
 * The fields an examination has in common: class, subject, session and term, its name and type,
 * four status flags and total time. EncryptExaminationModel repeats these members rather than
 * deriving from this class.
 */
namespace CommonLibrary.Models;

public class ExamCommonModel
{
    public ClassId ClassId { get; set; }
    public string ExaminationName { get; set; } = string.Empty;
    public MainExamModel.ExaminationTypeEnum ExaminationType { get; set; }
    public bool HasDecrypt { get; set; }
    public bool IsActivated { get; set; }
    public bool IsDownloaded { get; set; }
    public bool IsWritten { get; set; }
    public SessionId SessionId { get; set; }
    public SubjectId SubjectId { get; set; }
    public TermId TermId { get; set; }
    public TimeOnly TotalTime { get; set; }
}
