/*
 * Two-way telegram link that joins the send and receive sides and adds events for connecting-state
 * changes, connecting, connection loss, and errors.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface IOMComm : IOMCommOut, IOMCommIn
    {
        event EventHandler Connected;
        event ConnectingEventHandler ConnectingStateChanged;
        event EventHandler ConnectionLost;
        event EventHandler<ErrorProviderEventArgs> ErrorProvider;
    }
}
