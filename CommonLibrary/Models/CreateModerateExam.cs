/*
 * Names an exam and whether this is an update.
 */
namespace CommonLibrary.Models;

public class CreateModerateExam
{
    public ExamId ExamId { get; set; }
    public bool IsUpdate { get; set; }
}
