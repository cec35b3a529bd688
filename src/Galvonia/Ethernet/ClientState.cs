/*
 * Three connection states a client moves through: disconnected, connecting, connected.
 */
namespace GALVONIA.Ethernet
{
    enum ClientState
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }
}
