/*
 * Holds an exam id, a password, and the exam's objective and theory questions; each list starts
 * empty.
 */
namespace CommonLibrary.Models;

public class EncryptExamModel
{
    public ExamId ExamId { get; set; }
    public List<ObjectiveQuestionModerationModel> ObjectiveQuestions { get; set; } = [];
    public string Password { get; set; } = string.Empty;
    public List<TheoryQuestionModerationModel> TheoryQuestions { get; set; } = [];
}
