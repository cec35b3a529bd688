/*
 * Plain MSR read with a byte timeout; the read can be cancelled and reports through
 * PlainReadMSRFinished.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal interface IPlainMSR
    {
        void ReadMSR(byte timeout);
        
        void CancelReadMSR();

        event PlainReadMSRFinishedEventHandler PlainReadMSRFinished;
    }
}
