/*
 * Startable, disposable layer that exposes two communication endpoints: the OM comm interface and
 * the Hermes comm interface.
 */
using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Utils.Hermes;

namespace GALVONIA.ZalmetroDRV.FunctionLayer
{
    internal interface IFunctionLayer : IDisposable, IStartable
    {
        IOMComm Comm { get; }
        IHermesComm HermesComm { get; }
    }
}
