/*
 * Plain MSR read outcomes; value 3, which is authentication failure in ReadMSRResult, is skipped
 * here.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum PlainReadMSRResult
    {
        Successfull = 0,

        Timeout = 1,

        Canceled = 2,
        
        IoError = 4,
        
        MSRTestPending = 5
    }
}
