namespace CommonLibrary.Models;

public class DonwloadModerateExamModelResult
{
}
