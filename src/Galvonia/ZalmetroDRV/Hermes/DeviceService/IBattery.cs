/*
 * Enables battery events for a list of byte values, and raises BatteryEvent with the results.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal interface IBattery
    {
        void EnableBatteryEvents(IList<byte> values);

        event EventHandler<BatteryEventArgs> BatteryEvent;
    }
}
