using System;
using System.IO.Ports;
using System.Threading;

namespace EldaTor.Columbus
{
    /// <summary>
    /// Mono's SerialPort never raises DataReceived, on which the ROM-loader talk and the restart check wait: under Mono
    /// a thread watches the open port and calls the handler whenever bytes are waiting, as the event would.
    /// </summary>
    internal static class DataReceivedOnMono
    {
        public static void Watch(SerialPort port, SerialDataReceivedEventHandler handler)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        if (port.BytesToRead > 0)
                            handler(port, null);
                        else
                            Thread.Sleep(1);
                    }
                }
                catch (Exception)
                {
                    // the port was closed meanwhile
                }
            }) { IsBackground = true, Name = "DataReceived " + port.PortName }.Start();
        }
    }
}
