/*
 * Handler signature raised when a master secret renewal ends.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal delegate void MasterSecretRenewalFinishedEventHandler(object sender,
        MasterSecretRenewalFinishedEventArgs e);
}
