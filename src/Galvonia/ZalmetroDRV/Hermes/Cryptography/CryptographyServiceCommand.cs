/*
 * Byte command codes sent to the cryptography service.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum CryptographyServiceCommand : byte
    {
        PUBLIC_KEY = 1,
        PRE_MASTER_SECRET = 3,
        PUBLIC_KEY_VAR = 4
    }
}
