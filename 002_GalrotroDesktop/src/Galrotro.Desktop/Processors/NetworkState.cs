using Microsoft.JSInterop;
using UIApplicationLayer.Interfaces;

namespace Galrotro.Desktop.Processors;

/// <summary>
/// Whether the browser is online: the page's window.network script reports each change ("Network.StatusChanged").
/// </summary>
public class NetworkState(IJSRuntime js) : INetworkState
{
    private Action? _statusChanged;
    private DotNetObjectReference<NetworkState>? _reference;

    public bool IsOnline { get; set; } = true;

    public event Action StatusChanged
    {
        add
        {
            _statusChanged += value;
            if (_reference is not null)
                return;

            try
            {
                _reference = DotNetObjectReference.Create(this);
                _ = js.InvokeVoidAsync("network.initialize", _reference).AsTask();
            }
            catch (InvalidOperationException)
            {
                // Prerendering: the page's scripts are not there yet; the interactive render subscribes again.
                _reference = null;
            }
        }
        remove => _statusChanged -= value;
    }

    [JSInvokable("Network.StatusChanged")]
    public void OnStatusChanged(bool isOnline)
    {
        IsOnline = isOnline;
        _statusChanged?.Invoke();
    }
}
