/*
 * Command that carries raw bytes along with their length and a Sensitive flag, and can be
 * serialized to XML.
 */
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.Utils
{
    public interface ICommand : ISerialization
    {
        byte[] RawData { get; set; }
        int RawDataLength { get; }

        bool Sensitive { get; set; }
    }
}
