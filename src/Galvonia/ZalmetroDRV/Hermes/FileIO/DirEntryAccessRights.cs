using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// Bitflags encoding the file access permissions for a hermes file object.
    /// </summary>
    [Flags]
    internal enum DirEntryAccessRights : int
    {
        /// <summary>
        /// Nothing set according to permission flags. No permissions are available.
        /// </summary>
        None = (0),
        /// <summary>
        /// Execute rights for the current file/directory.
        /// </summary>
        Execute = (1),
        /// <summary>
        /// Write rights for the current file. This does not apply for a directory until the file itself is a directory.
        /// </summary>
        Write = (2),
        /// <summary>
        /// Read rights for the current object.
        /// </summary>
        Read = (4),
    }
}
