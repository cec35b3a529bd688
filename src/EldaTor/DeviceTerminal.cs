using GALVONIA.ZalmetroDRV.Devices;

namespace EldaTor
{
    /// <summary>
    /// An OMT in the network: the master at a router's bus (ROUTER_OMT) or a slave on a base
    /// station's bus (OMT_BASE).
    /// </summary>
    public class DeviceTerminal : DeviceRouter
    {
        public enum BusTypes
        {
            Unknown,
            Master,
            Slave
        }

        public DeviceTerminal(IDevice iDevice)
            : base(DeviceType.OMT, iDevice)
        {
            switch (iDevice.DeviceType)
            {
                case GALVONIADeviceType.ROUTER_OMT: BusType = BusTypes.Master; break;
                case GALVONIADeviceType.OMT_BASE: BusType = BusTypes.Slave; break;
                default: BusType = BusTypes.Unknown; break;
            }
        }

        public BusTypes BusType { get; private set; }
    }
}
