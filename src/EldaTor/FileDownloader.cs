using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;
using AlroVo;

namespace EldaTor
{
    /// <summary>
    /// Reads one file of a Sol into FileData, part by part; a part shorter than asked for is the
    /// end of the file. Setting abort stops it after the part on the way.
    /// </summary>
    internal class FileDownloader
    {
        private const int PartLength = 229 * 8;

        private readonly Device _device;
        private readonly ReadProgressCallback _progress;
        private readonly List<byte> _data = new List<byte>();
        private IFile _file;
        public bool abort;

        public event EldaTorActionEventHandler FileDownloadFinished;

        public FileDownloader(Device device, string filepath)
            : this(device, filepath, null)
        {
        }

        public FileDownloader(Device device, string filepath, ReadProgressCallback progress)
        {
            _device = device;
            Filepath = filepath;
            _progress = progress;
        }

        public string Filepath { get; private set; }

        public List<byte> FileData
        {
            get { return _data; }
        }

        public void start()
        {
            ((IHermesDevice)_device.IDevice).BeginInvoke(new Action(Open));
        }

        private void Open()
        {
            try
            {
                _file = ((ISol)_device.IDevice).FileIO.OpenFile(Filepath, OpenFileMode.Read);
                _file.Read(PartLength, PartRead, null);
                _device.IDevice.Transmit();
            }
            catch (Exception ex)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.FileIO, Filepath + ": " + ex.Message);
                Finish(EldaTorActionResult.Error);
            }
        }

        private void PartRead(IFile file, byte[] data, object callbackArg)
        {
            _data.AddRange(data);
            if (_progress != null)
                _progress(_data.Count, callbackArg);
            if (abort || data.Length < PartLength)
            {
                file.Close();
                _device.IDevice.Transmit();
                Finish(abort ? EldaTorActionResult.Abort : EldaTorActionResult.Okay);
                return;
            }
            file.Read(PartLength, PartRead, null);
            _device.IDevice.Transmit();
        }

        private void Finish(EldaTorActionResult result)
        {
            if (FileDownloadFinished != null)
                FileDownloadFinished(this, new EldaTorActionEventArgs(result));
        }
    }
}
