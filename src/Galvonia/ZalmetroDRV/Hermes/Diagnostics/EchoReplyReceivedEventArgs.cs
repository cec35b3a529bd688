/*
 * Carries an echo reply's payload to EchoReplyReceived subscribers; the list reference is stored
 * as given.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Diagnostics
{

    internal class EchoReplyReceivedEventArgs : EventArgs
    {
        readonly IList<byte> _data;

        public IList<byte> Data
        {
            get { return _data; }
        }

        public EchoReplyReceivedEventArgs(IList<byte> data)
        {
            
            _data = data;
        }
    }
}
