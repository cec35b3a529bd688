/*
 * Event data for a raw 16-bit brightness measurement, in which the value 0xFFFF marks a failed
 * measurement.
 */
using System;

using GALVONIA.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Maintenance
{
    internal class MeasuredBrightnessEventArgs : EventArgs
    {
        private UInt16 brightness;
        private bool successful;

        internal MeasuredBrightnessEventArgs(UInt16 brightness)
        {
            this.brightness = brightness;

            // Every other value counts as success: 0 or 1200 give Successfull true, and 0xFFFF
            // gives false while Brightness still returns 0xFFFF.
            this.successful = !(brightness == 0xFFFF);
        }
        
        public bool Successfull 
        {
            get
            {
                return this.successful;
            }
        }

        public UInt16 Brightness
        {
            get
            {
                return this.brightness;
            }
        }
    }
}
