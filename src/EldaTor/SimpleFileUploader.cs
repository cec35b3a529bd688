/*
 * Creates or empties one file on a device without writing data to it. start runs
 * EventThreadStartUpload through the device's BeginInvoke, which opens the path in WriteErase
 * mode, closes it at once and calls Transmit. Nothing reports completion, and a failure to start
 * is only logged.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using AlroVo;
using GALVONIA.ZalmetroDRV.Devices.Hermes;

namespace EldaTor
{
    internal class SimpleFileUploader
    {
        private string _devFilePath;
        private Device _dev;
        IAsyncResult result = null;
        /// <summary>
        /// start holds this lock across BeginInvoke, so a worker on another thread reads result
        /// only after it has been assigned.
        /// </summary>
        private readonly object _resultLock = new object();
        private delegate void TransmitCallerStartUpload(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string devFilePath);
    
        

        public SimpleFileUploader(Device dev, string targetFilename)
        {
            _dev = dev;
            _devFilePath = targetFilename;
        }

        public void start()
        {
            try
            {
                lock (_resultLock)
                {
                    result = ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_dev.IDevice).BeginInvoke(new TransmitCallerStartUpload(EventThreadStartUpload), new object[] {
                        _dev.IDevice,
                        _devFilePath});
                }
            }
            catch (Exception ex)
            {
                ZalmetroLog.WriteLine(_dev + " Exception " + ex.Message);
            }

        }

        private void EventThreadStartUpload(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string devFilePath)
        {
            FileIOService fioService = ((HermesDevice)_dev.IDevice).FileIO;
            IFile tmpFile = fioService.OpenFile(devFilePath, OpenFileMode.WriteErase);
            tmpFile.Close();
            iDevice.Transmit();
           
            IAsyncResult asyncResult;
            lock (_resultLock)
            {
                asyncResult = result;
            }
            ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_dev.IDevice).EndInvoke(asyncResult);
        }
    }
}
