/*
 * Outcomes of an MSR read; zero means success and nonzero codes give the other result.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum ReadMSRResult
    {
        Successfull = 0,

        Timeout = 1,

        Canceled = 2,

        AuthenticationFailedOnDevice = 3,

        IoError = 4,

        MSRTestPending = 5
    }
}
