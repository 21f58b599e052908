// Replacement of the AsyncAwaitBestPractices package (not served here): the one extension the code calls.
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    public static async void SafeFireAndForget(this Task task, Action<Exception>? onException = null)
        => await Run(task, ConfigureAwaitOptions.None, onException);

    public static async void SafeFireAndForget(this Task task, ConfigureAwaitOptions options, Action<Exception>? onException = null)
        => await Run(task, options, onException);

    /// <summary>
    /// Exceptions go only to onException; the real package also calls its
    /// SetDefaultExceptionHandling handler.
    /// </summary>
    private static async Task Run(Task task, ConfigureAwaitOptions options, Action<Exception>? onException)
    {
        try
        {
            await task.ConfigureAwait(options);
        }
        catch (Exception ex)
        {
            onException?.Invoke(ex);
        }
    }
}
