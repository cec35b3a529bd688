/*
 * Streams a source file to a device file in chunks, pacing each step with diagnostic echo pings.
 * Start sets the device status and queues EventThreadStartUpload through the device's BeginInvoke.
 * That method opens the target file, subscribes echoReplyReceived and sends a first ping of two
 * zero bytes. Each echo carries a progress byte and a status byte: 0x00 and 0xAA make NextChunk
 * append the next chunk and ping again, and 0xFF ends the upload. A watchdog timer is armed before
 * every ping, and the finish, timeout and thread-error paths all end in OnFileUploadFinished,
 * which resets state and raises FileUploadFinishedEvent.
 */
using System;
using System.IO;
using GALVONIA.ZalmetroDRV.Devices.Hermes;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;

namespace EldaTor
{
    /// <summary>
    /// Class for uploading file
    /// </summary>
    internal class FileUploader : AlroVo.IZalmetroTimerUser
    {
        /// <summary>
        /// Device-side file handle, opened in EventThreadStartUpload and written by NextChunk; it
        /// is closed and nulled when a read returns no bytes or in ResetUpload.
        /// </summary>
        IFile _devFile = null;

        protected FileIOService _fservice;
        protected Stream _fstream;
        /// <summary>
        /// Bytes read from _fstream per chunk; a derived class may change it before Start.
        /// </summary>
        protected int _chunkSize = 229;
        protected string _devFilePath;
        /// <summary>
        /// Bytes written so far; with _fullSize it gives the percentage NextChunk sends in each
        /// ping.
        /// </summary>
        protected long _currpos;
        protected DeviceHermes _device;
        /// <summary>
        /// Divisor for progress; it stays 0 when the stream is null, so a derived class must set
        /// it.
        /// </summary>
        protected long _fullSize;
        protected Device.Stati _status = Device.Stati.file_upload;

        private EldaTorActionEventHandler et;

        /// <summary>
        /// When true, a successful finish also closes the device file, zeroes progress and sets
        /// status to normal; other results do this regardless.
        /// </summary>
        private bool resetBaseProgress = true;

        /// <summary>
        /// The cast throws InvalidCastException for any Device that is not a DeviceHermes.
        /// </summary>
        public FileUploader(Device dev, Stream stream, string targetFilename)
        {
            _device = (DeviceHermes)dev;
            _devFilePath = targetFilename;
            _currpos = 0;
            _fstream = stream;

            // Stream.Length requires a seekable stream.
            if (_fstream != null) _fullSize = stream.Length;
        }

        public FileUploader(Device dev, Stream stream, string targetFilename, Device.Stati status)
            : this(dev, stream, targetFilename)
        {
            _status = status;
        }

        public string LogId { get { return "FileUploader " + _device.Serialnumber.ToString(); } }

        bool _rebootDeviceAfterUpload = false;
        public bool rebootDeviceAfterUpload
        {
            get { return _rebootDeviceAfterUpload; }
            set { _rebootDeviceAfterUpload = value; }
        }

        public Device Device { get { return _device; } }

        public event EldaTorActionEventHandler FileUploadFinishedEvent
        {
            // Lock-free add: read the delegate, build the combined one, and retry if another
            // thread replaced et in between, so concurrent subscribers are not lost.
            add
            {
                EldaTorActionEventHandler localAnswer;
                EldaTorActionEventHandler newAnswer;
                do
                {
                    localAnswer = et;
                    newAnswer = localAnswer + value;
                }
                while (System.Threading.Interlocked.CompareExchange(ref et, newAnswer, localAnswer) != localAnswer);
            }
            // Same retry loop; removing a handler that was never added leaves the list unchanged.
            remove
            {
                EldaTorActionEventHandler localAnswer;
                EldaTorActionEventHandler newAnswer;
                do
                {
                    localAnswer = et;
                    newAnswer = localAnswer - value;
                }
                while (System.Threading.Interlocked.CompareExchange(ref et, newAnswer, localAnswer) != localAnswer);
            }
        }

        /// <summary>
        /// Routes through the two-argument overload with an empty message.
        /// </summary>
        protected virtual void OnFileUploadFinished(EldaTorActionResult result)
        {
            OnFileUploadFinished(result, string.Empty);
        }

        /// <summary>
        /// ResetUpload runs before the event is raised, so handlers see the device already reset.
        /// </summary>
        protected virtual void OnFileUploadFinished(EldaTorActionResult result, string error)
        {
            _device.CheckAlive = true;
            ResetUpload(result);
            if (et != null) et(this, new EldaTorActionEventArgs(result, error));
        }

        /// <summary>
        /// Returns without waiting for the transfer; the outcome arrives later through
        /// FileUploadFinishedEvent.
        /// </summary>
        public virtual void Start()
        {
            AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " FileUploader.Start()");

            try
            {
                try
                {
                    // If setting the status throws, the inner catch logs and returns before
                    // anything is queued, and no finish event is raised.
                    _device.Status = _status;

                        AlroVo.ZalmetroLog.WriteLine("new status of " + _device.Serialnumber + ": "
                            + _device.Status);

                    _fservice = ((HermesDevice)_device.IDevice).FileIO;
                }
                catch (Exception e)
                {
                    AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.Statechange, "Could not change state: " + e.ToString());
                    return;
                }

                // The IAsyncResult is kept in a field because EventThreadStartUpload passes it to
                // EndInvoke at its end.
                result = ((IHermesDevice)_device.IDevice).BeginInvoke(new TransmitCallerWriteFile(EventThreadStartUpload), 
                                                                                _device.IDevice, 
                                                                                _devFilePath, 
                                                                                _fservice);
            }
            catch (Exception e)
            {
                _device.CheckAlive = true;
                AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " Error starting upload: " + Environment.NewLine + e.Message);
            }
        }

        #region writeFile

        private delegate void TransmitCallerWriteFile(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string filePath, FileIOService fioService);
        System.IAsyncResult result = null;
        private void EventThreadStartUpload(GALVONIA.ZalmetroDRV.Devices.IDevice iDevice, string filePath, FileIOService fioService)
        {
            AlroVo.ZalmetroLog.WriteLine("Thread " + System.Threading.Thread.CurrentThread.Name);

            ((HermesDevice)_device.IDevice).Diagnostics.EchoReplyReceived += echoReplyReceived;

            try
            {
                // WriteErase opens the target empty; NextChunk then appends to it.
                _devFile = fioService.OpenFile(_devFilePath, OpenFileMode.WriteErase);

                // Alive checks stay off during the transfer and come back on in
                // OnFileUploadFinished, the timeout handler or Start's error path.
                _device.CheckAlive = false;
                // Status byte 0x00 echoed back makes echoReplyReceived request the first chunk.
                byte[] dat = new byte[2];
                PingWithWatchdog(dat);

                iDevice.Transmit();
            }
            catch (Exception e)
            {
                // A failure opening the file or pinging disarms the watchdog and ends the upload
                // as Error with the exception message.
                AlroVo.ZalmetroLog.WriteLine("Exception: " + e.ToString());
                AlroVo.ZalmetroTimer.StopWatching(this);
                OnFileUploadFinished(EldaTorActionResult.Error, e.Message);
            }
            
            ((IHermesDevice)_device.IDevice).EndInvoke(result);
        }
        /// <summary>
        /// Checked at the start of each NextChunk; the base never aborts.
        /// </summary>
        protected virtual bool IsAborted() { return false; }
        #endregion

        /// <summary>
        /// Setzt Status auf Normal, wenn Upload erfolgreich oder Abort
        /// </summary>
        protected virtual void ResetUpload(EldaTorActionResult result)
        {
            ((HermesDevice)_device.IDevice).Diagnostics.EchoReplyReceived -= echoReplyReceived;

            // After unsubscribing, no further echo drives this upload. Only a successful finish
            // with resetBaseProgress false keeps the file, progress and status as they are.
            if (resetBaseProgress || result != EldaTorActionResult.Okay)
            {
                AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " ResetUpload: Progress = 0");

                if (_devFile != null)
                {
                    _devFile.Close();
                    _devFile = null;
                }

                OnSetProgress(0);
                _device.Status = Device.Stati.normal;
            }

            _device.fwUpdater = null;
        }

        /// <summary>
        /// Reads up to _chunkSize bytes, appends them and pings with the new percentage plus 0xAA
        /// if the buffer filled, 0xFF if not. With _fullSize 500 and chunk 229, reads of 229, 229
        /// and 42 send 46/0xAA, 92/0xAA and 100/0xFF. A 458-byte source gives a third read of 0,
        /// which closes the file and sends 100/0xFF.
        /// </summary>
        private void NextChunk()
        {
            AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " NextChunk IsAborted=" + IsAborted() + " _curpos=" + _currpos);

            // After an abort no read, write or ping happens, so the echo loop stops here.
            if (IsAborted()) return;

            byte[] buffer = new byte[_chunkSize];
            int size = _fstream.Read(buffer, 0, buffer.Length);

            byte[] dataOut;

            if (size > 0)
            {
                dataOut = new byte[size];
                Array.Copy(buffer, dataOut, size);
                // Seeking to the end before each write keeps chunks in order.
                _devFile.Seek(SeekOffsetType.EndOfFile, 0);
                _devFile.Write(dataOut);
                _currpos += size;
            }            
            else
            {
                AlroVo.ZalmetroLog.WriteLine("Close file _devFile=" + (_devFile == null ? "null" : "exists"));

                if (_devFile != null)
                {
                    _devFile.Close();
                    _devFile = null;
                }
            }

            int progr = (int)Math.Ceiling((double)(100.0 * _currpos) / _fullSize);

            // A short read means the source is exhausted. 0xFF makes the echo handler finish, and
            // 0xAA falls to its default case, which requests another chunk.
            if (size < buffer.Length)
            {
                dataOut = new byte[2];
                dataOut[0] = (byte)progr;
                dataOut[1] = 0xFF;

                PingWithWatchdog(dataOut);
            }
            else
            {
                dataOut = new byte[2];
                dataOut[0] = (byte)progr;
                dataOut[1] = 0xAA;
                PingWithWatchdog(dataOut);
            }
        }

        /// <summary>
        /// The watchdog is armed before each ping, so ZalmetroTimerElapsed ends the upload if no
        /// echo arrives within the default timeout; echoReplyReceived disarms it.
        /// </summary>
        private void PingWithWatchdog(byte[] data)
        {
            AlroVo.ZalmetroTimer.Watch(this, LibManager.EldaTorInstance.DefaultTimeout);
            ((HermesDevice)_device.IDevice).Diagnostics.Ping(data);
        }

        protected virtual void OnSetProgress(int value)
        {
            _device.Progress = value;
        }

        #region IZalmetroTimerUser Member

        /// <summary>
        /// Queues the Timeout finish through the device's BeginInvoke instead of running it on the
        /// timer callback.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {
            AlroVo.ZalmetroTimer.StopWatching(this);
            _device.CheckAlive = true;
            ((IHermesDevice)_device.IDevice).BeginInvoke(new Action<EldaTorActionResult>(OnFileUploadFinished), EldaTorActionResult.Timeout);
        }

        #endregion

        /// <summary>
        /// Any echo disarms the watchdog, but only two-byte replies are acted on: byte 0 is the
        /// progress and byte 1 the status.
        /// </summary>
        private void echoReplyReceived(object sender, GALVONIA.ZalmetroDRV.Hermes.Diagnostics.EchoReplyReceivedEventArgs e)
        {
            AlroVo.ZalmetroTimer.StopWatching(this);

            // Exact type match, so a sender of a type derived from DiagnosticsService is ignored.
            if (sender.GetType().Equals(typeof(GALVONIA.ZalmetroDRV.Hermes.Diagnostics.DiagnosticsService)))
            {
                if (e.Data.Count == 2)
                {
                    byte status = e.Data[1];

                    // Progress moves only when the device echoes the value back.
                    OnSetProgress(e.Data[0]);

                    switch (status)
                    {
                        case 0x00:
                            NextChunk();
                            break;
                        case 0xFF:
                            AlroVo.ZalmetroLog.WriteLine(_device.Serialnumber + " Upload finished");
                            // If switching to normal throws, handling stops here: no reboot, no
                            // stream close and no finish event.
                            if (resetBaseProgress)
                            {
                                try
                                {
                                    _device.Status = Device.Stati.normal;
                                }
                                catch (Exception ie)
                                {
                                    AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.Statechange, "Could not change state: " + ie.ToString());
                                    break;
                                }
                            }

                            if (rebootDeviceAfterUpload)
                            {
                                AlroVo.ZalmetroLog.WriteLine(_device + " reboot sol after upload fw");
                                GALVONIA.ZalmetroDRV.Hermes.Maintenance.IMaintenance iMaintenance = GALVONIA.ZalmetroDRV.Hermes.ServiceFactory.CreateMaintenance((GALVONIA.ZalmetroDRV.Devices.Hermes.HermesDevice)_device.IDevice);
                                iMaintenance.RestartSol();
                            }

                            _fservice.Device.Transmit();
                            // The source stream is closed here; ResetUpload, called through
                            // OnFileUploadFinished, closes the device file.
                            _fstream.Close();

                            OnFileUploadFinished(EldaTorActionResult.Okay);
                            break;
                        // 0xAA and any other status continue with the next chunk.
                        default:
                            NextChunk();
                            break;
                    } // switch
                } // if
            } // if
        }
    }
}
