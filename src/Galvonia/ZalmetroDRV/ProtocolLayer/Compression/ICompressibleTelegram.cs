/*
 * Type 0 telegram that a compression handler passed to it can try to compress; it reports whether
 * it is compressed and exposes its radio bytes.
 */
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Compression
{
    internal interface ICompressibleTelegram : ITelegramType0, ISerialization
    {
        bool IsCompressed { get; }

        void TryCompressTelegramDataUsingHandler(ICompressionHandler handler);

        byte[] RadioData { get; }
    }
}
