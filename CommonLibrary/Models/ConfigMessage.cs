/*
 * Pairs an exam id with a text message about it.
 */
namespace CommonLibrary.Models;

public class ConfigMessage
{
    public ExamId ExamId { get; set; }
    public string Message { get; set; } = string.Empty;
}
