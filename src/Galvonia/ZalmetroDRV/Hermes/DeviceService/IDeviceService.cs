/*
 * Device service facade that gives access to the status bar, battery, plain MSR and NFC
 * subsystems. Its commands enable flip-state and power-state events, whose changes arrive through
 * the two events.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    [CLSCompliant(true)]
    internal interface IDeviceService
    {
        IStatusBar StatusBar { get; }

        IBattery Battery { get; }
        
        IPlainMSR MSR { get; }

        INFC NFC { get; }


        void EnableFlipStateEvents();
        
        void EnablePowerStateEvents();

        void SetFriendlyException();


        event EventHandler<FlipStateChangedEventArgs> FlipStateChanged;

        event EventHandler<PowerStateChangedEventArgs> PowerStateChanged;
    }
}
