/*
 * Sender-plus-arguments handler signature for received type 0 telegrams.
 */
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine
{
    internal delegate void ReceivedTelegramType0EventHandler(object sender, ReceivedTelegramType0EventArgs e);
}
