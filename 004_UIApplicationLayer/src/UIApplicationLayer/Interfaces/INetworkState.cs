/*
 * Exposes a settable online flag, a method receiving the new status, and a StatusChanged event.
 */
namespace UIApplicationLayer.Interfaces
{
    public interface INetworkState
    {
        bool IsOnline { get; set; }
        void OnStatusChanged(bool isOnline);

        event Action StatusChanged;
    }
}
