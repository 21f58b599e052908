/*
 * Progress of a synchronisation run: status, percent done, a text, an error text, and whether it
 * ended.
 */
namespace CommonLibrary.Models;

public class SynchronizationModel
{
    public string Error { get; set; } = string.Empty;
    public StatusEnum Status { get; set; }
    public bool SyncEnded { get; set; }
    public double SyncPercent { get; set; }
    public string SyncText { get; set; } = string.Empty;

    /// <summary>
    /// Start is 0, so it is the default status.
    /// </summary>
    public enum StatusEnum
    {
        Start,
        End,
        Error
    }
}
