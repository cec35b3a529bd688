using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Contains parameters for the NFC.ReadUIDFinished event.
    /// </summary>
    internal class NFCReadUIDFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the read result together with the parsed tags; the tags are null when the read
        /// failed.
        /// </summary>
        private ReadNFCResult _result;
        private NFCTag[] _tags;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NFCReadUIDFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="tags">The tags.</param>
        public NFCReadUIDFinishedEventArgs(ReadNFCResult result, NFCTag[] tags)
        {
            this._result = result;
            this._tags = tags;
        }

        /// <summary>
        /// Gets <see cref="ReadNFCResult"/>.
        /// </summary>
        public ReadNFCResult Result
        {
            get
            {
                return this._result;
            }
        }

        /// <summary>
        /// Gets list of detected tags. In case of errors this is null.
        /// </summary>
        public NFCTag[] Tags
        {
            get
            {
                return this._tags;
            }
        }
    }
}
