/*
 * Carries one complete log text, already decoded from UTF-8 by LoggingService, to subscribers of
 * LogDataFromHermesLoggingReceived.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Logging
{ 
    internal class LogDataFromHermesLoggingReceivedEventArgs : EventArgs
    {
        private String _data;

        public String Data
        {
            get { return _data.ToString(); }
        }

        public LogDataFromHermesLoggingReceivedEventArgs(String data)
        {
            _data = data;
        }
    }

}
