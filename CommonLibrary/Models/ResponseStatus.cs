namespace CommonLibrary.Models;

public class ResponseStatus
{
    public static bool Success { get; set; }
}
