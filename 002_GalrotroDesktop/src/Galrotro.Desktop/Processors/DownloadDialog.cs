/*
 * Hands a byte array to BootstrapBlazor's DownloadService under the given file name, returning
 * true when the call completes and false if it throws.
 */
using BootstrapBlazor.Components;
using UIApplicationLayer.Interfaces;

namespace Galrotro.Desktop.Processors;

public class DownloadDialog(DownloadService download) : IDownloader
{
    public async Task<bool> Save(byte[] data, string filename, CancellationToken ctl)
    {
        try
        {
            await download.DownloadFromByteArrayAsync(filename, data);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
