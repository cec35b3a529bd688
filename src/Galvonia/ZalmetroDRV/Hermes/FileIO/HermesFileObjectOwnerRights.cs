using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// OwnerFlags encoding the accesspermission for the file owner of a file/directory.
    /// </summary>
    [Flags]
    internal enum HermesFileObjectOwnerRights : int
    {
        /// <summary>
        /// No permissions for the owner are available.
        /// </summary>
        None			    = 0,
        /// <summary>
        /// The owner has been exexcute permissions for the current file./directory
        /// </summary>
        Execute				= 1,
        /// <summary>
        /// The owner has write access to the current file. This does not apply for a directory until it contains
        /// any files.
        /// </summary>
        Write				= 2,
        /// <summary>
        /// The owner has write read to the file/directory.
        /// </summary>
        Read				= 4,
    }
}
