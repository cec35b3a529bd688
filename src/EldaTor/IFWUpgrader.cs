/*
 * Firmware upgrade job tied to one Device: Start begins it, AbortTransfer cancels the transfer,
 * and it exposes an upload-finished event.
 */
using AlroVo;
using Galvonia.DordaDex.GUI;
using EldaTor.Columbus;
using EldaTor.Rubicon;



namespace EldaTor
{
    internal interface IFWUpgrader
    {
        Device Device { get; }
        void AbortTransfer();
        void Start();

        event EldaTorActionEventHandler FileUploadFinishedEvent;
    }
}
