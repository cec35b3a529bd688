/*
 * NFC command codes: 0xB0 reads a UID and 0xB1 cancels a read.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum NFCCommand : byte
    {
        READ_UID = 0xB0, // 176
        CANCEL_READ = 0xB1 // 177
    }
}
