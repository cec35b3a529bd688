/*
 * Lists one directory of a device through its FileIO service and reports the result through the
 * Done event. Start switches off the device's CheckAlive and hands EventThreadStartLs to the
 * device's BeginInvoke. That method queues LsDir with lsDirFinished as callback and calls
 * Transmit. When Done has a handler, lsDirFinished copies the entries into DirEntries, switches
 * CheckAlive back on and raises Done with Okay, so DirEntries stays null until then.
 */
using System;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using AlroVo;
using EldaTor;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace EldaTor
{
    internal class LS
    {
        DeviceHermes _device;
        string _arg;

        private List<DirectoryEntry> dirEntries = null;
        private FileIOService _fioService = null;
        IAsyncResult result = null;
        /// <summary>
        /// Signature of EventThreadStartLs; BeginInvoke passes the object array built in Start to
        /// it in this order.
        /// </summary>
        private delegate void TransmitCallerStartLs(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string path, LsDirMode dirMode, FileIOService fioService);
    
        public LS(Device dev, string arg)
        {
            _device = (DeviceHermes) dev;
            _arg = arg;
            _fioService = (FileIOService)((GALVONIA.ZalmetroDRV.Hermes.ISol)dev.IDevice).FileIO;
        }

        internal event EldaTorActionEventHandler Done;
        internal List<DirectoryEntry> DirEntries { get { return dirEntries; } }

        public void Start()
        {
            try
            {
                ZalmetroLog.log(ZalmetroLog.LogType.FileIO, "starting ls for directory:" + _arg);
                _device.CheckAlive = false;

                // The argument is wrapped in slashes: "logs" becomes "/logs/", an empty argument
                // becomes "//" and ".." becomes "/../".
                result = ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_device.IDevice).BeginInvoke(new TransmitCallerStartLs(EventThreadStartLs), new object[] {
                    _device.IDevice,
                    "/" + _arg + "/",
                    LsDirMode.ListSize,
                    _fioService});
                
            }
            catch (Exception ex)
            {
                // Start failed, so no callback will switch CheckAlive back on; it is restored
                // here.
                _device.CheckAlive = true;
                ZalmetroLog.WriteLine(_device + " ex:" + ex);
            }
        }

        private void EventThreadStartLs(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string path, LsDirMode dirMode, FileIOService fioService)
        {
            fioService.LsDir( path, dirMode, lsDirFinished, null);
            iDevice.Transmit();
          
            ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_device.IDevice).EndInvoke(result);
        }

        private void lsDirFinished(DirectoryEntry[] entries, object arg)
        {
            ZalmetroLog.log(ZalmetroLog.LogType.FileIO, "ls done for directory:" + _arg);

            if (Done != null)
            {
                dirEntries = new List<DirectoryEntry>(entries);
                _device.CheckAlive = true;
                Done(this, new EldaTorActionEventArgs(EldaTorActionResult.Okay));
            }
        }
    }
}
