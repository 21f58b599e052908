/*
 * Implements IDownloader by wrapping the bytes in a memory stream and handing it with the file
 * name to the injected CommunityToolkit file saver.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;
using UIApplicationLayer.Interfaces;

namespace Galrotro.AllPlatform.Processors
{
    public class DownloadDialog : IDownloader
    {
        private IFileSaver _fileSaver;
        public DownloadDialog(CommunityToolkit.Maui.Storage.IFileSaver fileSaver)
        {
           _fileSaver = fileSaver;
        }
        public async Task<bool> Save(byte[] data, string filename, CancellationToken ctl)
        {
            // Returns the saver's success flag. Any exception, including cancellation through ctl,
            // yields false instead of propagating.
            try
            {
                using var stream = new MemoryStream(data);
                var filePath = await _fileSaver.SaveAsync(filename, stream, ctl);
                return filePath.IsSuccessful;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
