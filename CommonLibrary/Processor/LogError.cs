/*
 * Appends each error as one timestamped, tab-separated line to ErrorLog.txt; a single static
 * semaphore lets only one call write at a time.
 */
namespace CommonLibrary.Processor;

public static class LogError
{
    private static readonly SemaphoreSlim FileLock = new(1, 1);

    /// <summary>
    /// Appends one line to ErrorLog.txt in the document root.
    /// </summary>
    public static async Task ErrorLog(string callerMethod, int callerLineNumber, string callerFilePath, string title, string message)
    {
        await FileLock.WaitAsync();
        // An IOException is swallowed and other exceptions propagate; the finally releases the
        // semaphore on every path.
        try
        {
            // A null or blank DocumentRoot sends the log to the temp directory.
            var file = Path.Combine(string.IsNullOrWhiteSpace(Functions.DocumentRoot) ? Path.GetTempPath() : Functions.DocumentRoot, "ErrorLog.txt");
            await File.AppendAllTextAsync(file, $"{DateTime.Now:O}\t{title}\t{message}\t{callerMethod}\t{callerFilePath}:{callerLineNumber}{Environment.NewLine}");
        }
        catch (IOException)
        {
        }
        finally
        {
            FileLock.Release();
        }
    }
}
