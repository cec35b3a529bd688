/*
 * Uploads a firmware archive through FileUploader and, if a matching .sig file lies beside it,
 * then uploads that file as update.sig. The maintenance service is told when the download starts
 * and receives progress scaled over both files. It is also told when the download has finished or
 * been aborted. OnFileUploadFinished chains the transfers: an Okay result for the archive reopens
 * the stream on the signature and calls base.Start again, and other results end the upgrade.
 */
using System;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Tar;

namespace EldaTor
{
    /// <summary>
    /// Class for uploading firmware to Sol basestation
    /// </summary>
    class HermesFWUpgrader : FileUploader, IFWUpgrader
    {
        /// <summary>
        /// Per instance, so each upgrader keeps its own archive, signature and target file.
        /// </summary>
        string _archiveFileName;
        string _signatureFilename ;
        string _targetFile;
        /// <summary>
        /// Set by AbortTransfer and acted on at the next chunk by IsAborted.
        /// </summary>
        bool _abort = false;
        /// <summary>
        /// Makes the abort sequence run once.
        /// </summary>
        bool _aborted = false;
        /// <summary>
        /// Cleared on abort or at the final finish, so no further progress reaches the maintenance
        /// service.
        /// </summary>
        bool _canSetProgress = true;
        GALVONIA.ZalmetroDRV.Hermes.Maintenance.IMaintenance _im;
        bool _firstFile = true;
        /// <summary>
        /// Archive size, the offset for overall progress while the signature is sent.
        /// </summary>
        long _firstFileSize=0;
        /// <summary>
        /// Archive plus signature size, the divisor for overall progress.
        /// </summary>
        long _totalSize = 0;
        bool _sentDownloadFInished = false;

        /// <summary>
        /// The base receives a null stream, so _fullSize and _fstream are set here from the
        /// archive.
        /// </summary>
        public HermesFWUpgrader(Device dev, string targetFilename)
            : base(dev, null, targetFilename, Device.Stati.FW_updating)
        {
            _archiveFileName = LibManager.EldaTorInstance.getHermesArchiveFileName();
            _targetFile = targetFilename;
            _im = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateMaintenance((GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)_device.IDevice);

            _abort = false;

            FileInfo fi = new FileInfo(_archiveFileName);
            _fullSize = fi.Length;

            _firstFileSize = _fullSize;
            _totalSize = _fullSize;

            _fstream = File.OpenRead(fi.FullName);
            _chunkSize = 150000;
            AlroVo.ZalmetroLog.WriteLine("chunksize=" + _chunkSize);

            // Get signature file if available
            string[] sigFiles = Directory.GetFiles(Path.GetDirectoryName(_archiveFileName), Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(_archiveFileName)) + "_*.sig");
            // Two extensions are stripped from the archive name before searching its folder, so
            // "fw.tar.gz" searches for "fw_*.sig". The first match is used, and its length is
            // added to _totalSize.
            if (sigFiles.Length > 0)
            {
                _signatureFilename = sigFiles[0];
                fi = new FileInfo(_signatureFilename);
                if (fi.Exists)
                {
                    AlroVo.ZalmetroLog.WriteLine("Signaturefile exists: " + _signatureFilename + " size= " + fi.Length);
                    _totalSize += fi.Length;
                }
                else _signatureFilename = null;
            }

            _firstFile = true;
        }

        // Overridden functions
        public override void Start()
        {
            if (!EldaTor.LogFirmwareUpdate) _device.LogDisable();
 
            AlroVo.ZalmetroLog.WriteLine("xxx StartFW upgrade at " + DateTime.Now.ToLongTimeString());

            AlroVo.ZalmetroLog.WriteLine("_im=" + ((_im == null) ? "null" : "exists"));
            _sentDownloadFInished = false;
            // The maintenance service hears that the download starts before base.Start begins the
            // transfer.
            if (_im != null) _im.StartUpdateDownload();

            AlroVo.ZalmetroLog.WriteLine("base.Start()");
            base.Start();
        }

        /// <summary>
        /// Sets flags only; the transfer stops at the next NextChunk, when IsAborted runs the abort
        /// sequence.
        /// </summary>
        public void AbortTransfer()
        {
            AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " ABORT TRANSFER");
            _abort = true;
            _canSetProgress = false;
        }

        protected override bool IsAborted()
        {
            // With no maintenance service, abort requests are ignored. On the first check after an
            // abort, it disarms the watchdog, notifies the service, transmits, closes the stream
            // and finishes as Abort; later checks just return true.
            if (_im != null)
            {
                if (_abort)
                {
                    if (!_aborted)
                    {
                        AlroVo.ZalmetroTimer.StopWatching(this);
                        _im.AbortUpdateDownload(1);
                        _fservice.Device.Transmit();
                        _fstream.Close();

                        OnFileUploadFinished(EldaTorActionResult.Abort);
                        _aborted = true;
                    }
                    return true;
                }
            }
            return false;
        }

        protected override void OnFileUploadFinished(EldaTorActionResult result)
        {
            AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " UpooadFinished: " + result);

            // Clearing _firstFile first makes the signature's own finish take the else branch; the
            // same object is reused for the second upload.
            if (_firstFile && _signatureFilename != null && result == EldaTorActionResult.Okay)
            {
               _firstFile = false;
               _archiveFileName = _signatureFilename;
               _devFilePath = "update.sig";

                try
                {
                    FileInfo fi = new FileInfo(_archiveFileName);
                    _fullSize = fi.Length;
                    _currpos = 0;

                    _fstream = File.OpenRead(fi.FullName);
                }
                catch (Exception e)
                {
                    // If the signature cannot be opened, the failure goes out through LibManager
                    // and no finish event is raised.
                    LibManager.EldaTorInstance.FireUploadFileFailedEvent(Device, _archiveFileName, e.Message);
                    return;
                    
                }
                // Send the signature file
                AlroVo.ZalmetroLog.WriteLine("Send signature file");
                base.Start();
            }
            else  // Real end of upgrade procedure
            {
                _canSetProgress = false;

                // Sent at most once, only for a result whose numeric value is 0, and followed by
                // the device-disappeared event.
                if (_im != null && (int) result == 0 && ! _sentDownloadFInished)
                {
                    AlroVo.ZalmetroLog.WriteLine("UpdateDownloadFinished(" + _targetFile + ")");    
                    _im.UpdateDownloadFinished(_targetFile);
                    _sentDownloadFInished = true;
                    LibManager.EldaTorInstance.fireDeviceDisappearedEvent(_device);
                }

                AlroVo.ZalmetroLog.WriteLine("xxx Ended upgrade at " + DateTime.Now.ToLongTimeString());

                base.OnFileUploadFinished(result);
            }
        }

        /// <summary>
        /// value is the percent of the current file, rescaled to the whole upgrade. With a 900-byte
        /// archive and a 100-byte signature, 50% of the archive gives ceil(100*450/1000)=45. 50% of
        /// the signature gives ceil(100*(900+50)/1000)=95.
        /// </summary>
        protected override void OnSetProgress(int value)
        {
            double currFilesSent = (double) value * (double) _fullSize / 100.0;

            if (_firstFile)
                value = (int)Math.Ceiling(100 * currFilesSent / _totalSize);
            else
                value = (int)Math.Ceiling(100.0 * (_firstFileSize + currFilesSent) / _totalSize);
                
            base.OnSetProgress(value);

            if (_canSetProgress && _im != null)
                _im.UpdateDownloadProgress((byte)value);
        }
    }
}
