/*
 * NFC read-result event code 0xB1, the same value as the cancel command.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum NFCEvent : byte
    {
        READ_RESULT = 0xB1 // 177
    }
}
