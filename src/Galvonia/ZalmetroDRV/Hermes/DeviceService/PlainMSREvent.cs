/*
 * Plain MSR event codes: read data is 0xA2 and read error is 0xA3.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum PlainMSREvent : byte
    {
        READ_DATA = 0xA2, // 162
        READ_ERROR = 0xA3 // 163
    }
}
