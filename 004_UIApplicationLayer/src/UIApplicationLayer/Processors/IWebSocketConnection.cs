/*
 * Declares WebSocket connect, disconnect, and sending a transaction model with a boolean result.
 */
using CommonLibrary.Models;

namespace UIApplicationLayer.Processors;

public interface IWebSocketConnection
{
    Task<bool> SendData(WebsocketTransactionModel data);
    Task ConnectWebSocket(bool isWasm = false);
    Task Disconnect();
}
