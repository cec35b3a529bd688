using System;
using GALVONIA.ZalmetroDRV.Utils;


namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    // for Unit Test, simulate a protocol handler with this interface,
    // since this is only used inside DordaDex, this interface is internal
    internal interface IProtocolHandler : IDisposable
    {
        /// <summary>
        /// Log writer for telegram traffic; set it before traffic starts if every telegram should
        /// be logged.
        /// </summary>
        IZalmetroTeleLogfileWriter TeleLogWriter { get; set; }

        /// <summary>
        /// A second log writer for the serial link, kept apart from the general telegram log.
        /// </summary>
        IZalmetroTeleLogfileWriter SerialTeleLogWriter { get; set; }

        /// <summary>
        /// Hands a telegram to the protocol layer for sending.
        /// </summary>
        void Send(ITelegram tele);
        /// <summary>
        /// Call once before Send; events are raised only after initialisation.
        /// </summary>
        void Init();

        // *** array of events
        event Connected_Delegate Connected;
        /// <summary>
        /// Raised on each step of connecting, such as trying a baud rate or resetting the network.
        /// </summary>
        event ConnectingEventHandler ConnectingStateChanged;
        /// <summary>
        /// Reports errors to the user of the handler instead of throwing them across the link
        /// thread.
        /// </summary>
        event ErrorProvider_Delegate ErrorProvider;
        /// <summary>
        /// Raised for each complete telegram received from the link.
        /// </summary>
        event ReceivedTelegram_Delegate ReceivedTelegram;
    }
}
