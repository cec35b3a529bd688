/*
 * Event data carrying the wrapper that raised the event, the instruction byte and the payload
 * bytes; all three can still be set after construction.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Classic
{
    class ReceivedTelegramEventArgs : EventArgs
    {
        private ICommonClassicDevice _device;
        private byte[] _data;
        private byte _instr;

        internal ReceivedTelegramEventArgs(ICommonClassicDevice device, byte instr, byte[] bytes)
        {
            _device = device;
            // The array reference is stored as passed, with no copy made here.
            _data = bytes;
            _instr = instr;
        }

        public ICommonClassicDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public byte Instruction
        {
            get { return _instr; }
            set { _instr = value; }
        }
    }
}
