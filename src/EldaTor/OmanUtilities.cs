namespace EldaTor
{
    internal class OmanUtilities
    {
        /// <summary>
        /// The 16 bit word at the offset, low byte first.
        /// </summary>
        public int GetWord(byte[] data, int offset)
        {
            return data[offset] | (data[offset + 1] << 8);
        }
    }
}
