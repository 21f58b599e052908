/*
 * A question's id with its last modification time, and nothing else.
 */
namespace CommonLibrary.Models;

public class CommonQuestionModel
{
    public QuestionId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
}
