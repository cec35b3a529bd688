/*
 * Immutable event data pairing a brightness value with the GetBrightnessStatus that came with it;
 * both are fixed at construction.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    internal class BrightnessEventArgs : EventArgs
    {
        private readonly GetBrightnessStatus _status;
        private readonly double _value;

        internal BrightnessEventArgs(GetBrightnessStatus status, double value)
        {
            _status = status;
            _value = value;
        }

        public GetBrightnessStatus Status
        {
            get { return _status; }
        }
        
        public double Value
        {
            get { return _value; }
        }
    }
}
