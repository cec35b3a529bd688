using GALVONIA.ZalmetroDRV.Utils;
using NLog;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Compression
{
    /// <summary>
    /// Radio compression is switched off (ProtocolHandler): the data stays as it is, so no
    /// telegram ever counts as compressed.
    /// </summary>
    internal class CompressionHandler : ICompressionHandler
    {
        public CompressionHandler(byte[] dictionary)
        {
        }

        public byte[] CompressData(byte[] data, bool isEncByteInData)
        {
            return data;
        }

        public void ResetDictionary()
        {
        }
    }

    /// <summary>
    /// Hands the data on without the leading flag byte, as nothing is compressed.
    /// </summary>
    internal class DecompressionHandler : IDecompressionHandler
    {
        public byte[] DecompressData(byte[] data, bool isEncByteInData, bool isCompressed)
        {
            if (!isEncByteInData) return data;
            byte[] result = new byte[data.Length - 1];
            System.Buffer.BlockCopy(data, 1, result, 0, result.Length);
            return result;
        }

        public void UpdateDictionary(byte[] uncompressedData, bool isEncByteInData)
        {
        }
    }

    internal static class CompressionLogger
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.ProtocolLayer.Compression");

        public static void LogCompressedTeleReceivedFromClient(ITelegramType0 tele, byte[] compressedData)
        {
            _logger.Debug("compressed tele snr={0} telNr={1}: {2} bytes, {3} after decompression", tele.SerialNumber, tele.TelegramNumber, compressedData.Length, tele.TelegramData.Length);
        }

        public static void LogUnCompressedTeleReceivedFromClient(ITelegramType0 tele)
        {
            _logger.Debug("uncompressed tele snr={0} telNr={1}: {2} bytes", tele.SerialNumber, tele.TelegramNumber, tele.TelegramData.Length);
        }
    }
}
