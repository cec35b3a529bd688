namespace AlroVo
{
    /// <summary>
    /// The checksum of a system ID, as the devices build it (EldaTor.Crc).
    /// </summary>
    internal static class Checksum
    {
        /// <summary>
        /// The bytes swapped in pairs: 0 1 2 3 gives 1 0 3 2.
        /// </summary>
        public static byte[] swap(byte[] data)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                result[i] = data[i + 1];
                result[i + 1] = data[i];
            }
            return result;
        }

        /// <summary>
        /// CRC-16 (0x8408) from the start value, low byte first.
        /// </summary>
        public static byte[] crc(byte[] data, uint startValue)
        {
            uint sum = startValue;
            foreach (byte b in data)
            {
                sum = EldaTor.Crc.crc(b, sum);
            }
            return new byte[] { (byte)(sum & 0xFF), (byte)(sum >> 8) };
        }
    }
}
