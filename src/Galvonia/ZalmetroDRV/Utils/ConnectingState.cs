/*
 * Phases of connecting: trying a baud rate, or resetting the network.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal enum ConnectingState
    {
        TryBaudrate,
        ResetNetwork,
    }
}
