/*
 * Record of a user's id, email, password and names; every string starts empty, not null.
 */
namespace CommonLibrary.Models;

public record CommonUserModel
{
    public UserId Id { get; set; }
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Firstname { get; set; } = string.Empty;
    public string Lastname { get; set; } = string.Empty;
    public string Othernames { get; set; } = string.Empty;
}
