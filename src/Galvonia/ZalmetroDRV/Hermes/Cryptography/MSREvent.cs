/*
 * Byte MSR event codes for authentication, read data and read errors.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum MSREvent : byte
    {
        HHT_AUTHENTICATION = 2,
        READ_DATA = 4,
        READ_ERROR = 5
    }
}
