namespace CommonLibrary.Models;

public class StatusCode
{
    public static string Successful { get; set; } = string.Empty;
}
