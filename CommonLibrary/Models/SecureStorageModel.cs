/*
 * Groups a theme name, a database name and password, and a user id in one record.
 */
namespace CommonLibrary.Models;

public record SecureStorageModel
{
    public string CurrentTheme { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string DatabasePassword { get; set; } = string.Empty;
    public UserId UserId { get; set; }
}
