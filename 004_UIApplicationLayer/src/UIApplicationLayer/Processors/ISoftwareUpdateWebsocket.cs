/*
 * A contract for asynchronously opening a websocket connection for a software update.
 */
using CommonLibrary.Models;

namespace UIApplicationLayer.Processors
{
    public interface ISoftwareUpdateWebsocket
    {
        Task ConnectWebSocket(SoftwareUpdateDto download);
    }
}
