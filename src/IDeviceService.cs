/*
 * Defines the device service contract: events for connection, incoming data and playback changes,
 * and methods to apply live JSON or to run a JSON playback.
 */
using System;
namespace iFactory.Device
{
    public interface IDeviceService
    {
        event Action OnConnected;
        event Action OnDisconnected;
        event Action<string> OnDateUpdated;
        event Action<bool> OnPlayback;
        void ApplyJson(string json);
        void StartPlayback();
        void SetPlayback(string json);
        void StopPlayback();
    }
}
