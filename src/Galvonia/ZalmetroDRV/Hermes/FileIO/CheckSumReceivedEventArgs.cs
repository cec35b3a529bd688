using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    internal class CheckSumReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The checksum is reported as a signed int, exactly as the file service delivers it.
        /// </summary>
        string path;
        int checkSum;

        internal CheckSumReceivedEventArgs(string path, int checkSum)
        {
            this.path = path;
            this.checkSum = checkSum;
        }

        /// <summary>
        /// Gets the device's absolute path of the file/folder, that the checksum has been computed for.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the checksum that has been computed for the file/folder.
        /// </summary>
        public int CheckSum
        {
            get { return checkSum; }
        }
    }
}
