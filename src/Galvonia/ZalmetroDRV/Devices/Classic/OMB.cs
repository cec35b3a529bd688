/*
 * Adds nothing to NetworkDevice beyond a public constructor that lets the caller choose the device
 * type, while the router command queue and timeout are inherited.
 */
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.Devices.Classic;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    internal class OMB : NetworkDevice
    {
        #region "Initialisierung"

        public OMB(GALVONIADeviceType type, int serialNumber,     
                                IOMCommOut output, IOMCommIn input)
            : base(type, serialNumber, output, input)
        {
        }

        #endregion
    }
}
