/*
 * Downloads a software update file over a websocket into a folder under the user's application
 * data. ConnectWebSocket opens a connection authenticated with the session's JWT and passes the
 * open socket to ProcessSoftwareUpdate. ProcessSoftwareUpdate reads each message into a buffer,
 * deserializes it into a transaction model and appends its bytes to the file. The socket is
 * disposed once processing ends or a WebSocketException is caught.
 */
using System.Net.WebSockets;
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace UIApplicationLayer.Processors;

public class SoftwareUpdateWebsocket(UserLocalData sessionVariables) : ISoftwareUpdateWebsocket
{
    private readonly UserLocalData _sessionVariables = sessionVariables;
    private readonly string _address = String.Empty;

    public async Task ConnectWebSocket(SoftwareUpdateDto download)
    {
        CancellationToken token = CancellationToken.None;
        ClientWebSocket websocket = new();
        try
        {
            websocket.Options.KeepAliveInterval = TimeSpan.FromMinutes(1);
            // The token is read from session data when this call runs, so it must already be set.
            websocket.Options.SetRequestHeader("Authorization", $"Bearer {_sessionVariables.JwtToken}");

            await websocket.ConnectAsync(new Uri($"{_address}/SoftwareWebsocket/Update/{1001}/{download.Filename}"), token);

            await ProcessSoftwareUpdate(websocket, download, token);
        }
        catch (WebSocketException)
        {

        }
        finally
        {
            websocket?.Dispose();
        }

    }

    private static async Task ProcessSoftwareUpdate(ClientWebSocket websocket, SoftwareUpdateDto download, CancellationToken token)
    {
        var tempWorkFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Client Suite", "TempUpdate");

        Directory.CreateDirectory(tempWorkFolder);

        var fileName = Path.Combine(tempWorkFolder, download.Filename);
        bool isDownloaded = false;

        // The buffer is capped at 512000 bytes: a Size of 1000 gives a 1000-byte buffer, and a
        // Size of 2000000 gives 512000.
        var bufferLength = download.Size < 512000 ? download.Size : 512000;

        var buffer = new byte[bufferLength];

        // Append mode extends an existing file of the same name instead of replacing it.
        var stream = new FileStream(fileName, FileMode.Append);

        await using (stream)
        {
            while (websocket.State == WebSocketState.Open)
            {
                try
                {
                    var receive = await websocket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    var docDetails = Functions.DeserializeTx<SoftwareUpdateTransactionModel>(buffer);

                    if (docDetails is null) return;

                    if (docDetails.Size == docDetails.SocketByteData!.Length)
                    {
                        await stream.WriteAsync(docDetails.SocketByteData, token);
                    }
                    else
                    {
                        // Only the first Size bytes are kept: a 4096-byte payload with Size 1000
                        // writes 1000 bytes.
                        var newBuffer = new byte[docDetails.Size];

                        Array.Copy(docDetails.SocketByteData, newBuffer, docDetails.Size);

                        await stream.WriteAsync(newBuffer, token);
                    }

                    isDownloaded = true;

                    if (receive.EndOfMessage)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Any exception marks the download as failed.
                    isDownloaded = false;
                    break;
                }
            }
        }

        // This runs after the await using block has closed the stream, so the file is no longer
        // held open when it is deleted.
        if (!isDownloaded)
        {
            File.Delete(fileName);
        }
    }
}
