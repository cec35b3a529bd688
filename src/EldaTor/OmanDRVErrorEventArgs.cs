using System;
using System.IO;
using System.Net.Sockets;
using GALVONIA.ZalmetroDRV.Utils;

namespace EldaTor
{
    /// <summary>
    /// An error of the driver: the serial port could not be used, the UDP port could not be
    /// bound, or anything else.
    /// </summary>
    public class OmanDRVErrorEventArgs : EventArgs
    {
        public enum OmanDRVErrorType
        {
            General,
            COMPort,
            UPDPort
        }

        internal OmanDRVErrorEventArgs(Exception exception, OMConfig config)
        {
            Message = exception != null ? exception.Message : String.Empty;
            if (exception is SocketException)
            {
                ErrorType = OmanDRVErrorType.UPDPort;
                Port = config.ServerPort.ToString();
            }
            else if (exception is IOException || exception is UnauthorizedAccessException)
            {
                ErrorType = OmanDRVErrorType.COMPort;
                Port = config.ComPort;
            }
            else
                ErrorType = OmanDRVErrorType.General;
        }

        public string Message { get; private set; }
        public OmanDRVErrorType ErrorType { get; private set; }
        public string Port { get; private set; }
    }
}
