/*
 * Settings for an on-screen alert that use Radzen's AlertStyle and Variant types, plus close and
 * timeout flags.
 */
namespace CommonLibrary.Models.Notification;

public class AlertDisplayModel
{
    public Radzen.AlertStyle AlertStyle { get; set; }
    public bool AllowClose { get; set; }
    public bool Close { get; set; }
    public string Message { get; set; } = string.Empty;
    public bool NoTimeout { get; set; }
    public Radzen.Variant Variant { get; set; }
}
