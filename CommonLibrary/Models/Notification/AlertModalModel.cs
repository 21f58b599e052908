/*
 * Title, message and OK button text for a modal alert.
 */
namespace CommonLibrary.Models.Notification;

public class AlertModalModel
{
    public string Message { get; set; } = string.Empty;
    public string OkText { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
}
