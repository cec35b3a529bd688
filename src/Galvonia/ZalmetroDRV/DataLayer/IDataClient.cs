/*
 * Disposable OM communication client that connects through a named RS232 port at a chosen baud
 * rate.
 */
using System;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.DataLayer
{
    internal interface IDataClient : IDisposable, IOMComm
    {
        void ConnectOMNetwork(String RS232Port, GALVONIA_BaudRate baudRate);
    }
}
