/*
 * Declares a cancellable save of bytes under a filename, returning a boolean.
 */
namespace UIApplicationLayer.Interfaces
{
    public interface IDownloader
    {
        Task<bool> Save(byte[] data, string filename, CancellationToken ctl);
    }
}
