/*
 * An empty class; it declares no members and carries no data.
 */
namespace CommonLibrary.Models;

public class CreateQuestion
{
}
