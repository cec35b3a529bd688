/*
 * Status bar control: enable touch events for chosen icons, set an icon's color and byte interval,
 * restore its state, and receive IconTouched.
 */
using System.Drawing;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal interface IStatusBar
    {
        void EnableEvents(params StatusBarIcon[] icons);
        
        void SetState(StatusBarIcon icon, Color color, byte interval);

        void RestoreState(StatusBarIcon icon);


        event IconTouchedEventHandler IconTouched;
    }
}
