using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// Type of hermes device.
    /// </summary>
    internal enum HermesDeviceType
    {
        /// <summary>
        /// Device type is SOL.
        /// </summary>
        SOL = (int)0,
    }
}
