using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// HermesFileObject type.
    /// </summary>
    internal enum DirEntryType : int
    {
        /// <summary>
        /// Type is a file object.
        /// </summary>
        File = (1),
        /// <summary>
        /// Type is a directory object. This object may contain more hermes file objects.
        /// </summary>
        Directory = (2 )
    }
}
