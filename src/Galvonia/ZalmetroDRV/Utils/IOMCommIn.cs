/*
 * Receive side of the telegram link, raising ReceivedTelegram with incoming telegrams.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface IOMCommIn
    {
        event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;
    }
}
