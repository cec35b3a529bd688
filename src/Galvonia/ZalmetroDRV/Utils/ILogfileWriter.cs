using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    /// <summary>
    /// A writer of a log file; disposing it closes the file.
    /// </summary>
    internal interface ILogfileWriter : IDisposable
    {
    }
}
