/*
 * Handler signature raised when an NFC UID read finishes.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal delegate void NFCReadUIDFinishedEventHandler(object sender, NFCReadUIDFinishedEventArgs e);
}
