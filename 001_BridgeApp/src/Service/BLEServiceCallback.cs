/*
 * Receives discovery, connection and disconnection events; only disconnection carries no Bridge
 * argument.
 */
using BridgeApp.Model;

namespace BridgeApp.Service
{
    public interface BLEServiceCallback
    {
        void OnDiscovered(Bridge bridge);
        void OnConnected(Bridge bridge);
        void OnDisconnected();
    }
}
