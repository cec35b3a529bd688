/*
 * Exposes the MSR subsystem and starts master secret renewal from a premaster secret, reporting
 * completion through an event.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal interface ICryptography
    {
        IMSR MSR
        {
            get;
        }

        void InitiateMasterSecretRenewal(SecureByteArray premasterSecret);

        event MasterSecretRenewalFinishedEventHandler MasterSecretRenewalFinished;
    }
}
