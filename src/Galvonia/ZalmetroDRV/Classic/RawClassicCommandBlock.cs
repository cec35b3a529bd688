/*
 * Pairs a received telegram with its kind, ordinary or power-on, for a device event thread's
 * queue.
 */
namespace GALVONIA.ZalmetroDRV.Classic
{
    class RawClassicCommandBlock
    {
        public enum RawClassicCommandType
        {
            ReceivedTel,
            PowerOn
        }

        public RawClassicCommandType commandType;

        public Utils.ITelegramType0 Data;
    }
}
