using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Contains parameters for the PlainMSR.PlainReadMSRFinished event.
    /// </summary>
    internal class PlainReadMSRFinishedEventArgs : EventArgs
    {
        private PlainReadMSRResult _result;

        private byte[] _track1;
        private byte[] _track2;
        private byte[] _track3;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PlainReadMSRFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="data">The MSR-Data.</param>
        public PlainReadMSRFinishedEventArgs(PlainReadMSRResult result, byte[] data)
        {
            // When data is null, as on failure, all three tracks stay null.
            this._result = result;

            if (data != null)
                this.GetTracksFromData(data);
        }

        /// <summary>
        /// Each track is a length byte followed by that many bytes. Example: 02 AA BB 00 01 CC
        /// gives track1 = AA BB, an empty track2, and track3 = CC.
        /// </summary>
        private void GetTracksFromData(byte[] data)
        {
            int dataIndex = 0;

            GetTrackFromData(data, ref dataIndex, out _track1);
            GetTrackFromData(data, ref dataIndex, out _track2);
            GetTrackFromData(data, ref dataIndex, out _track3);
        }

        private void GetTrackFromData(byte[] data, ref int indexData, out byte[] track)
        {
            // A truncated buffer throws here, inside the event args constructor.
            track = new byte[data[indexData]];      // first element in track data array is length of track
            Array.Copy(data, indexData + 1, track, 0, track.Length);      // we do not want to copy the length, so index must be increase by 1
            indexData += track.Length + 1;      // increase data index to beginning of next track
        }
        #region public properties
        /// <summary>
        /// Gets <see cref="PlainReadMSRResult"/>.
        /// </summary>
        public PlainReadMSRResult Result
        {
            get
            {
                return this._result;
            }
        }

        /// <summary>
        /// Gets the raw byte array for track1.
        /// </summary>
        public byte[] Track1
        {
            get
            {
                return this._track1;
            }
        }

        /// <summary>
        /// Gets the raw byte array for track2.
        /// </summary>
        public byte[] Track2
        {
            get
            {
                return this._track2;
            }
        }

        /// <summary>
        /// Gets the raw byte array for track3.
        /// </summary>
        public byte[] Track3
        {
            get
            {
                return this._track3;
            }
        }
        #endregion
    }
}
