namespace CommonLibrary.Models;

public class ClassIdModel
{
}
