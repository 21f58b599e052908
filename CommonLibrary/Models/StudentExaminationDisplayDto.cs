/*
 * One answered question for display: the question, any question it depends on, the right answer,
 * the student's answer, when it was given, and whether it was correct.
 */
namespace CommonLibrary.Models;

public class StudentExaminationDisplayDto
{
    public string Answer { get; set; } = string.Empty;
    public DateTime AnswerTime { get; set; }
    public string DependentQuestion { get; set; } = string.Empty;
    public bool IsCorrect { get; set; }
    public string Question { get; set; } = string.Empty;
    public string StudentAnswer { get; set; } = string.Empty;
}
