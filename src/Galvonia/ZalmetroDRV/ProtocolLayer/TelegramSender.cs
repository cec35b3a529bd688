using GALVONIA.ZalmetroDRV.Utils;
using System;
using AlroVo;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer {
    /// <summary>
    /// Sends telegrams and tracks their acknowledgement; one sender per device serial number.
    /// </summary>
    internal interface ITelegramSender {
        /// <summary>
        /// Queues or sends the telegram; completion is reported later through ReceivedAck or
        /// ReceivedNak.
        /// </summary>
        void Send(ITelegram tele);
        /// <summary>
        /// Matches the acknowledgement by telegram number to the pending telegram.
        /// </summary>
        void ReceivedAck(int telegramNumber);
        /// <summary>
        /// The reason decides whether the telegram is repeated or dropped.
        /// </summary>
        void ReceivedNak(int telegramNumber, NakReason reason);
        /// <summary>
        /// Called on timeout so that a telegram without an answer can be repeated.
        /// </summary>
        void TimerFired();
    }

    /// <summary>
    /// Reason byte sent in a NAK; the values are fixed by the device protocol, and 0x04 and 0x05
    /// are not defined here.
    /// </summary>
    internal enum NakReason : byte {
        BUFFER_FULL = 0x01,       // Empfaenger  Buffer voll
        SAME_TEL_NR = 0x02,       // Empfangen Telegrammummer gleich Puffer Telegrammummer
        GALVONIA_BUFFER_FULL = 0x03,  // Galvoniabuffer war voll (Turbolader-OM1)
        /// <summary>
        /// Sent by a device that is not yet powered on.
        /// </summary>
        WAIT_FOR_POWER_ON = 0x06
    }

}
