/*
 * Looks up the telegram sender for a serial number and lists all the senders it holds.
 */
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer {
    internal interface ITelegramSenderRepository {
        ITelegramSender GetTelegramSender(int serialNumber);
        IEnumerable<ITelegramSender> GetSenderList();
    }
}
