/*
 * Distinguishes the cryptography service itself from its MSR subsystem.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum CryptographySubsystems
    {
        CryptographyService,
        MSR
    }
}
