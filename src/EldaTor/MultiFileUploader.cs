/*
 * Uploads a list of host files to paired device paths one after another, reporting combined
 * progress and optionally restarting the device at the end. Start sets the upload status, switches
 * off CheckAlive, arms a 3000 ms watchdog and runs EventThreadStartMultiUpload through the
 * device's BeginInvoke for the first pair only. Each later file is started from
 * copyProgressCallback once the previous one reports 100 percent. Each report re-arms the
 * watchdog, so a gap of more than 3000 ms between reports ends the upload with Timeout. Host and
 * target paths are paired by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using AlroVo;
using EldaTor;

using System.IO.Ports;
using System.Security.Cryptography;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.Maintenance;

namespace EldaTor
{
    internal class MultiFileUploader : IZalmetroTimerUser, IFWUpgrader
    {
        #region Private Fields
        /// <summary>
        /// Sum of the host file sizes and the denominator of the progress formula.
        /// </summary>
        private long totalUploadSize = 0;
        /// <summary>
        /// Bytes of the files already completed.
        /// </summary>
        private long finishedFileUploadSize = 0;
        /// <summary>
        /// Index of the file in progress, used with fileSizes and both path lists.
        /// </summary>
        private int indUploadFile = 0;
        private List<long> fileSizes = new List<long>();

        protected List<string> _devFilePaths = new List<string>();
        protected List<string> _hostFilePaths = new List<string>();

        protected DeviceHermes _device;
        protected IFileIO _fioService = null;
        protected Device.Stati _status = Device.Stati.file_upload;

        private bool _rebootDeviceAfterUpload = false;

        IAsyncResult result = null;
        /// <summary>
        /// Guards result between Start, which assigns it from BeginInvoke, and the worker, which
        /// reads it for EndInvoke. Start holds the lock across BeginInvoke, so a worker on another
        /// thread reads result only after it is set.
        /// </summary>
        private readonly object _resultLock = new object();
        
        private delegate void TransmitCallerStartMultiUpload(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string hostPath, string devicePath);
        #endregion

        #region Constructor
        public MultiFileUploader(Device dev, IList<string> hostFiles, IList<string> targetFiles)
        {
            _device = (DeviceHermes)dev;
            _devFilePaths.AddRange(targetFiles);
            _hostFilePaths.AddRange(hostFiles);
            _fioService = ((ISol)dev.IDevice).FileIO;

            // Sizes are read from the host files here, so a missing file makes FileInfo.Length
            // throw in the constructor, before any upload starts.
            foreach (string file in hostFiles)
            {
                FileInfo fi = new FileInfo(file);
                fileSizes.Add(fi.Length);
                totalUploadSize += fi.Length;
            }
        }
        #endregion

        #region Public Methods
        public string LogId
        {
            get { return "FileUploader " + _device.Serialnumber.ToString(); }
        }

        public bool rebootDeviceAfterUpload
        {
            get { return _rebootDeviceAfterUpload; }
            set { _rebootDeviceAfterUpload = value; }
        }

        public Device Device
        {
            get { return _device; }
        }
        #endregion

        #region Public Events
        public event EldaTorActionEventHandler FileUploadFinishedEvent;
        #endregion

        #region Protected Methods
        protected virtual void OnFileUploadFinished(EldaTorActionResult result)
        {
            // CheckAlive is switched on before the handlers run; copyProgressCallback may switch
            // it off again afterwards.
            _device.CheckAlive = true;
            if (FileUploadFinishedEvent != null)
                FileUploadFinishedEvent(this, new EldaTorActionEventArgs(result));
        }
        #endregion

        #region Public Methods
        public virtual void Start()
        {
            ZalmetroLog.WriteLine(_device + " MultiFileUploader.Start()");
            try
            {
                try
                {
                    _device.Status = _status;
                }
                catch (Exception ex)
                {
                    ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                    return;
                }
                _device.CheckAlive = false;

                // If no progress arrives within 3000 ms, ZalmetroTimerElapsed reports Timeout.
                ZalmetroTimer.Watch(this, 3000);

                lock (_resultLock)
                {
                    // Only the first pair starts here. With empty lists, index 0 throws, and the
                    // catch logs it and restores CheckAlive.
                    result = ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_device.IDevice).BeginInvoke(new TransmitCallerStartMultiUpload(EventThreadStartMultiUpload), new object[] {
                        _device.IDevice,
                        _hostFilePaths[0],
                        _devFilePaths[0]});
                }
            }
            catch (Exception ex)
            {
                _device.CheckAlive = true;
                ZalmetroLog.WriteLine(_device + " Error starting upload: " + Environment.NewLine + ex.Message);
            }
        }

        private void EventThreadStartMultiUpload(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string hostPath, string devicePath)
        {
            ((FileIOService)_fioService).CopyFileToDeviceAsync(hostPath, devicePath, copyProgressCallback, null);
            iDevice.Transmit();

            IAsyncResult asyncResult;
            lock (_resultLock)
            {
                asyncResult = result;
            }
            ((GALVONIA.ZalmetroDRV.Hermes.IHermesDevice)_device.IDevice).EndInvoke(asyncResult);
        }

        /// <summary>
        /// Overall progress counts completed files plus the current file's share. Example: with
        /// sizes 1000 and 3000 and the second file at 50 percent, (1000 + 1500) * 100 / 4000 =
        /// 62.5, which the cast truncates to 62.
        /// </summary>
        private void copyProgressCallback(object arg, int percent)
        {

			ZalmetroTimer.StopWatching(this);
            ZalmetroLog.WriteLine(_device + " copyProgressCallback: percent=" + percent + " finishedFileUploadSize=" + finishedFileUploadSize + " totalUploadSize=" + totalUploadSize);
            _device.Progress = (int) (((double)finishedFileUploadSize + (double)fileSizes[indUploadFile] * (double)percent / 100)*100 / totalUploadSize);
            if (percent == 100)
            {
                ZalmetroLog.WriteLine(_device + " Finished copying file " + _hostFilePaths[indUploadFile]);

                finishedFileUploadSize += fileSizes[indUploadFile];
                indUploadFile++;

                // After the last file, an optional restart is sent and then Okay is reported. When
                // a restart was requested, CheckAlive ends up off, overriding the true set in
                // OnFileUploadFinished.
                if (indUploadFile >= _hostFilePaths.Count)
                {
                    if (rebootDeviceAfterUpload)
                    {
                        IMaintenance main = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateMaintenance((HermesDevice)_device.IDevice);
                        main.RestartSol();
                        _device.IDevice.Transmit();
                    } 
                    OnFileUploadFinished(EldaTorActionResult.Okay);
                    _device.Progress = 0;
                    _device.CheckAlive = !rebootDeviceAfterUpload;
                }
                else
                {
                    ZalmetroLog.WriteLine(_device + " Copy next file: " + _hostFilePaths[indUploadFile] + " to " + _devFilePaths[indUploadFile]);

					// The next copy is queued directly from this callback, not through
					// BeginInvoke.
					ZalmetroTimer.Watch(this, 3000);

					((FileIOService)_fioService).CopyFileToDeviceAsync(_hostFilePaths[indUploadFile], _devFilePaths[indUploadFile], copyProgressCallback, null);
                }
            }
			else
				ZalmetroTimer.Watch(this, 3000);
			
        }

        protected virtual bool IsAborted()
        {
            return false;
        }

        /// <summary>
        /// A non-Okay result clears progress and returns the device to normal status; Okay leaves
        /// both unchanged.
        /// </summary>
        protected virtual void ResetUpload(EldaTorActionResult result)
        {
            if (result != EldaTorActionResult.Okay)
            {
                _device.Progress = 0;
                _device.Status = Device.Stati.normal;
            }
        }

       
		/// <summary>
		/// Watchdog expiry: switches CheckAlive back on and reports Timeout through
		/// FileUploadFinishedEvent.
		/// </summary>
		public void ZalmetroTimerElapsed(int callbackArg)
		{
			ZalmetroTimer.StopWatching(this);
			_device.CheckAlive = true;
			OnFileUploadFinished(EldaTorActionResult.Timeout);
		}     
      
        public void AbortTransfer()
        {
        }
        #endregion
    }
}
