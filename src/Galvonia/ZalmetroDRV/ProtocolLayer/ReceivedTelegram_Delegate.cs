/*
 * Callback that takes only the received-telegram event data, with no sender.
 */
namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal delegate void ReceivedTelegram_Delegate(ReceivedTelegram_EventArgs e);
}
