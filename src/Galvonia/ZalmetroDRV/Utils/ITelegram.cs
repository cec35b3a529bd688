/*
 * Telegram with a serial number and a command list; it can build its bytes, report whether it is
 * valid, and split itself into a list of telegrams.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface ITelegram : ISerialization
    {
        int SerialNumber { get; set; }
        ICommandList Data { get; set; }
        byte[] BuildTelegram();
        bool IsValid { get; }
        IList<ITelegram> Split();
    }
}
