/*
 * Event data for a connection state change, with a baud rate for states that report one.
 */
using System;

namespace EldaTor
{
    public class EldaTorStateChangedEventArgs: EventArgs
    {
        EldaTorState _state;
        int _baudrate;

        public EldaTorStateChangedEventArgs(EldaTorState state)
        {
            _state = state;
            // 0 stands for no baud rate given.
            _baudrate = 0;
        }

        public EldaTorStateChangedEventArgs(EldaTorState state, int baudrate)
        {
            _state = state;
            _baudrate = baudrate;
        }

        public EldaTorState State
        {
            get
            {
                return this._state;
            }
        }

        public int Baudrate
        {
            get
            {
                return this._baudrate;
            }
        }
    }
}
