/*
 * Wraps one flag telling whether an action succeeded.
 */
namespace CommonLibrary.Models;

public class SuccessfulActionModel
{
    public bool IsActionSuccessful { get; set; }
}
