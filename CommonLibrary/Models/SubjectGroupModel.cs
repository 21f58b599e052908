namespace CommonLibrary.Models;

public class SubjectGroupModel
{
}
