/*
 * ISO norm of a read NFC tag; zero means unknown.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum NFCISONorm
    {
        Unknown = 0,
        
        ISO15693 = 0x20, // 32
        
        ISO14443A = 0x30 // 48
    }
}
