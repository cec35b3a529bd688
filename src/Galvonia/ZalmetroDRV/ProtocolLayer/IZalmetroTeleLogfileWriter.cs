/*
 * Log file writer that also records telegrams, with separate calls for received and sent ones.
 */
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal interface IZalmetroTeleLogfileWriter : ILogfileWriter
    {
        void WriteReceivedTele(ITelegram tele);
        void WriteSendTele(ITelegram tele);
    }
}
