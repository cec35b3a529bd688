/*
 * Signature for connecting-state change handlers, taking the sender and ConnectingEventArgs.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal delegate void ConnectingEventHandler(object sender, ConnectingEventArgs e);
}
