namespace CommonLibrary.Models;

/// <summary>
/// The server's answer to a command: a status and a message (JSON of the result, or the reason it failed).
/// </summary>
public class QueryMessage
{
    public Status StatusCode { get; set; }
    public string Message { get; set; } = string.Empty;

    public enum Status
    {
        Success = 1000,
        AlreadyExists = 1001,
        Expired = 1002,
        FailedToAuthenticate = 1003,
        HttpError = 1004,
        NetworkIssue = 1005,
        OverWriting = 1006,
        Servering_LocalData = 1007
    }
}
