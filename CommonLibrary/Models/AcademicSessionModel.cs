namespace CommonLibrary.Models;

public class AcademicSessionModel
{
}
