namespace CommonLibrary.Models;

public class QueryFilter
{
}
