/*
 * Ties one checksum request to a fixed device path. The constructor subscribes to FileIO's
 * CheckSumReceived. GetChecksum stores a callback and asks FileIO for the checksum, and the
 * handler calls that callback once, for a result whose path matches. Dispose removes the
 * subscription.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    internal class ClientChecksum : IDisposable
    {
        FileIOService _fileIO;
        #region private members
        string _path = null;
        ChecksumCallback _callback = null;
        #endregion

        #region constructor
        public ClientChecksum(IHermesDevice device, string path)
        {
            _path = path;
            // The device has to be a HermesDevice, or this cast throws InvalidCastException.
            this._fileIO = ((Devices.Hermes.HermesDevice)device).FileIO;
            _fileIO.CheckSumReceived += new EventHandler<CheckSumReceivedEventArgs>(_fileIO_CheckSumReceived);
        }

        /// <summary>
        /// The callback fires once for the first checksum whose path equals _path.
        /// </summary>
        void _fileIO_CheckSumReceived(object sender, CheckSumReceivedEventArgs e)
        {
            if (_callback != null)
            {
                if (e.Path == _path)
                {
                    ChecksumCallback tmpCallback = this._callback;
                    // Cleared before the call, so the callback can start another GetChecksum
                    // without hitting the pending check.
                    this._callback = null;

                    tmpCallback(e.CheckSum);
                }
            }
        }
        #endregion Constructor

        #region IFileIO Members
        public void GetChecksum(ChecksumCallback callback)
        {
            // Results for other paths leave the callback stored, so the request stays pending
            // until a matching path arrives.
            if (_callback != null) 
                throw new InvalidOperationException("Only one GetChecksum can be pending for the path " + _path);

            _callback = callback;
            _fileIO.GetCheckSum(_path);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in the constructor.
            _fileIO.CheckSumReceived -= new EventHandler<CheckSumReceivedEventArgs>(_fileIO_CheckSumReceived);
        }
        #endregion
    }
}
