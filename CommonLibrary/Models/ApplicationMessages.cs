/*
 * An empty class that declares no members and carries no data.
 */
namespace CommonLibrary.Models;

public class ApplicationMessages
{
}
