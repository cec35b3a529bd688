/*
 * Event data for one TCP packet: its command, its payload and a flag marking the payload as
 * sensitive. Client uses the flag to log only a header before passing the event on. The fields are
 * readonly, but the list is stored as given.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace GALVONIA.Ethernet
{
    class PacketReceivedEventArgs : EventArgs
    {
        private readonly IList<byte> _data;
        private readonly Command _command;
        private readonly bool _sensitive;

        public IList<byte> Data
        {
             get{ return _data; }
        }
        public Command Command
        {
            get{ return _command; }
        }
        public bool Sensitive
        {
            get { return _sensitive;}
        }
        public PacketReceivedEventArgs(Command command, bool sensitive, IList<byte> data)
        {
            _data = data;
            _command = command;
            _sensitive = sensitive;
        }
    }
}
