namespace CommonLibrary.Models;

public class ObjectiveQuestionModel
{
}
