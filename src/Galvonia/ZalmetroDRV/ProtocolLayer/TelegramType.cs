/*
 * Telegram type numbers; type 0, valued zero, is the only member.
 */
namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal enum TelegramType
    {
        GALVONIA_TYPE0 = 0,
    }
}
