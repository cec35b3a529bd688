/*
 * NFC read outcomes numbered 0 to 4; zero means success.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal enum ReadNFCResult
    {
        Successfull = 0,

        Timeout = 1,
        
        Cancelled = 2,
        
        ReadIOError = 3,
        
        NFCTestPending = 4
    }
}
