using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// Interface to a GALVONIA Router OMT Device
	/// </summary>
	internal class RouterOMT : RoutingDevice
	{
        public RouterOMT(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER_OMT, serialNumber, output, input)
		{
		}
	}
}
