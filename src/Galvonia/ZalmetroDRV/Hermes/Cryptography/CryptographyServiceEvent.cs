/*
 * Byte event codes returned by the cryptography service.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum CryptographyServiceEvent : byte
    {
        TEMP_KEY = 2,
        STORAGE_RESULT = 4,
        TEMP_KEY_VAR = 5
    }
}
