using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    /// <summary>
    /// Creates the link layer and its telegrams and commands.
    /// </summary>
    internal static class ProtocolFactory
    {
        /// <summary>
        /// The configuration the driver was opened with.
        /// </summary>
        public static OMConfig Configuration { get; set; }

        /// <summary>
        /// The serial link: framer on the port, protocol handler, tele processing on top. The
        /// tele processing serves classic devices and Hermes over radio alike.
        /// </summary>
        public static void CreateTeleProcessor(string comPort, GALVONIA_BaudRate baudRate, out IOMComm omComm,
            out IHermesCommChannel radioComm, IInputDataSynchronizationContext inputContext)
        {
            ProtocolHandler handler = new ProtocolHandler();
            handler.Communicator = new ProtocolFramer20(comPort, (int)baudRate);
            TeleProcessingImpl teleProcessing = new TeleProcessingImpl(handler, inputContext);
            omComm = teleProcessing;
            radioComm = teleProcessing;
        }

        public static ITelegramType0 CreateTelegramType0()
        {
            return new TelegramType0Impl();
        }

        public static ITelegramType0 CreateTelegramType0(int serialNumber, Type0_Instruction instruction)
        {
            return new TelegramType0Impl(serialNumber, instruction);
        }

        public static ITelegramType0 CreateTelegramType0(int serialNumber, byte instruction)
        {
            return new TelegramType0Impl(serialNumber, instruction);
        }

        public static ITelegramType0 CreateHermesTelegram(int serialNumber)
        {
            return new HermesTelegram(serialNumber);
        }

        public static ICommandList CreateCommandList()
        {
            return new CommandListImpl();
        }

        /// <summary>
        /// The command list of a block of the given service (EventItem); the block carries the
        /// service, so the list is the same as any other.
        /// </summary>
        public static ICommandList CreateCommandList(byte service)
        {
            return CreateCommandList();
        }

        public static ICommand CreateCommand(IList<byte> commandData)
        {
            return new BaseCommand(commandData);
        }
    }
}
