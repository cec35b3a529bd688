/*
 * Callback given one received type 0 telegram.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal delegate void TelegramReceivedCallback(ITelegramType0 telegram);
}
