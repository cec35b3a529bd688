/*
 * Handler signature raised when an MSR read finishes.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    internal delegate void ReadMSRFinishedEventHandler(object sender,
        ReadMSRFinishedEventArgs e);
}
