using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Compression
{
    /// <summary>
    /// A type 0 telegram as it goes over the radio: with its checksum calculator (CRC unless set)
    /// and, where a compression handler made the data shorter, the compressed data with bit 7 of
    /// the first byte set.
    /// </summary>
    internal class CompressibleTelegram : TelegramType0Impl, ICompressibleTelegram
    {
        private byte[] _compressedData;

        public CompressibleTelegram(int serialNumber, Type0_Instruction instruction)
            : base(serialNumber, instruction)
        {
            CheckSumCalculator = CrcCheckSumCalculator.Instance;
        }

        public CompressibleTelegram(ITelegramType0 telegram)
            : base(telegram.SerialNumber, telegram.Type0InstructionAsValue)
        {
            CheckSumCalculator = CrcCheckSumCalculator.Instance;
            TelegramNumber = telegram.TelegramNumber;
            // the bytes as they go on the wire, e.g. with the flag byte of a Hermes telegram
            Data.Add(ProtocolFactory.CreateCommand(telegram.TelegramData));
            Data.Sensitive = telegram.Data.Sensitive;
        }

        public bool IsCompressed
        {
            get { return _compressedData != null; }
        }

        public void TryCompressTelegramDataUsingHandler(ICompressionHandler handler)
        {
            byte[] data = base.TelegramData;
            byte[] compressed = handler.CompressData(data, true);
            if (compressed != null && data.Length > 0 && compressed.Length < data.Length)
            {
                compressed[0] |= 0x80;
                _compressedData = compressed;
            }
        }

        public override byte[] TelegramData
        {
            get { return _compressedData ?? base.TelegramData; }
        }

        public byte[] RadioData
        {
            get { return TelegramData; }
        }
    }
}
