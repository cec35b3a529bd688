/*
 * Compresses byte arrays against a dictionary, which callers can reset.
 */
namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Compression
{
    internal interface ICompressionHandler
    {
        byte[] CompressData(byte[] data, bool isEncByteInData);

        void ResetDictionary();
    }
}
