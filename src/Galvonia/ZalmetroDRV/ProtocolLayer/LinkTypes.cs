using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
    internal delegate void Connected_Delegate(EventArgs e);

    internal delegate void ErrorProvider_Delegate(ErrorProviderEventArgs e);

    /// <summary>
    /// The checksum a received telegram was sent with.
    /// </summary>
    internal enum ChkSumType
    {
        CRC,
        SUM,
        UNDEFINED
    }

    /// <summary>
    /// Bytes of the serial frame: DLE STX ... DLE ETX.
    /// </summary>
    internal static class Framing_Protocol
    {
        public const byte DLE = 0x10;
    }

    /// <summary>
    /// The serial line under the protocol handler.
    /// </summary>
    internal interface ICommunication : IDisposable
    {
        event ReceivedDataEventHandler ReceivedData;
        bool Open();
        void Close();
        bool IsOpen { get; }
        IZalmetroTeleLogfileWriter TeleLogWriter { set; }
        IZalmetroTeleLogfileWriter SerialTeleLogWriter { set; }
    }

    internal interface ICheckSumCalculator
    {
        ushort GetChecksum(IList<byte> data, int start, int count);
    }

    /// <summary>
    /// CRC-16 with polynomial 0x8408 (EldaTor.Crc), start value 0.
    /// </summary>
    internal sealed class CrcCheckSumCalculator : ICheckSumCalculator
    {
        public static readonly CrcCheckSumCalculator Instance = new CrcCheckSumCalculator();

        public ushort GetChecksum(IList<byte> data, int start, int count)
        {
            uint sum = 0;
            for (int i = start; i < start + count; i++)
                sum = EldaTor.Crc.crc(data[i], sum);
            return (ushort)sum;
        }
    }

    /// <summary>
    /// The 16 bit sum of the bytes.
    /// </summary>
    internal sealed class SumCheckSumCalculator : ICheckSumCalculator
    {
        public static readonly SumCheckSumCalculator Instance = new SumCheckSumCalculator();

        public ushort GetChecksum(IList<byte> data, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
                sum += data[i];
            return (ushort)sum;
        }
    }
}
