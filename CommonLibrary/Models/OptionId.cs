/*
 * Names the four options, with None as the zero value that an unset choice holds.
 */
namespace CommonLibrary.Models;

public enum OptionId
{
    None,
    Option1,
    Option2,
    Option3,
    Option4
}
