/*
 * MSR control: authenticate with a master key, read once with a byte timeout, or start, stop and
 * cancel reading. Results arrive through ReadMSRFinished.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal interface IMSR
    {
        void ReadMSR(byte timeout, SecureByteArray masterKey);

        void StartAuth(SecureByteArray masterKey);

        void StartReadMSR();

        void StopReadMSR();

        void CancelReadMSR();

        event ReadMSRFinishedEventHandler ReadMSRFinished;
    }
}
