/*
 * Plain MSR command codes: begin read is 0xA1 and cancel read is 0xA4.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum PlainMSRCommand : byte
    {
        BEGIN_READ = 0xA1, // 161
        CANCEL_READ = 0xA4  // 164
    }
}
