/*
 * Declares UserModel, holding a nested UserType enum with no values.
 */
namespace CommonLibrary.Models;

public class UserModel
{

    public enum UserType
    {
    }
}
