/*
 * Declares UserDetailsModel, a static class with no members.
 */
namespace CommonLibrary.Models;

public static class UserDetailsModel
{
}
