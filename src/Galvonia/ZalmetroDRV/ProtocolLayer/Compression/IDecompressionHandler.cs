/*
 * Decompresses bytes, told whether they are compressed and whether an Enc byte is in the data, and
 * feeds uncompressed data into its dictionary.
 */
namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Compression
{
    internal interface IDecompressionHandler
    {
        byte[] DecompressData(byte[] data, bool isEncByteInData, bool isCompressed);

        void UpdateDictionary(byte[] uncompressedData, bool isEncByteInData);
    }
}
