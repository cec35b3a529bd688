/*
 * Reads an NFC UID with a byte timeout; the read can be cancelled and reports through
 * ReadUIDFinished.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal interface INFC
    {
        void ReadUID(byte timeout);
        
        void CancelReadUID();

        event NFCReadUIDFinishedEventHandler ReadUIDFinished;
    }
}
