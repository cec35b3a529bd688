using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    /// <summary>
    /// The end of an encrypted MSR read.
    /// </summary>
    internal class ReadMSRFinishedEventArgs : EventArgs
    {
    }
}
