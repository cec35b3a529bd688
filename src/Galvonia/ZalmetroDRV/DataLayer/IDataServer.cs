using System;

namespace GALVONIA.ZalmetroDRV.DataLayer
{
    /// <summary>
    /// Listening server beside the data client (see IServerConfig); FunctionLayerImpl only disposes it.
    /// </summary>
    internal interface IDataServer : IDisposable
    {
    }
}
