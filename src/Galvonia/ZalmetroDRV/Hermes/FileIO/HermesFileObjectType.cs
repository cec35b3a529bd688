using System;

namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// Type of a hermes file object.
    /// </summary>
    internal enum HermesFileObjectType : int
    {
        /// <summary>
        /// Object is a file.
        /// </summary>
        File				= 1,
        /// <summary>
        /// Object is a directory.
        /// </summary>
        Directory			= 2,
    }
}
