namespace CommonLibrary.Models;

public class ClassGroupModel
{
}
