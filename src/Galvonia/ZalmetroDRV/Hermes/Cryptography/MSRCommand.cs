/*
 * Byte MSR command codes; values 16 to 19 cover auth start and read control.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal enum MSRCommand : byte
    {
        BEGIN_READ = 1,
        AUTHENTICATE_HOST = 3,
        START_AUTH = 16,
        START_READ = 17,
        STOP_READ = 18,
        CANCEL_READ = 19
    }
}
