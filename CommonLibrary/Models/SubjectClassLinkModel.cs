namespace CommonLibrary.Models;

public class SubjectClassLinkModel
{
}
