namespace CommonLibrary.StaticClasses;

public static class ClientMessagesStatus
{
    public static string Response200Ok { get; set; } = string.Empty;
}
