/*
 * A message for display and its kind; an unset MessageType is Normal, the zero value.
 */
namespace CommonLibrary.Models;

public class AlertMessageModel
{
    public bool IsNotification { get; set; }
    public string Message { get; set; } = string.Empty;
    public MessageAlertEnum MessageType { get; set; }

    public enum MessageAlertEnum
    {
        Normal,
        Success,
        Info
    }
}
