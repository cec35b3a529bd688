using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// Interface to a GALVONIA Router Light Device
	/// </summary>
	internal class RouterLight : RoutingDevice
	{
        public RouterLight(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER_LIGHT, serialNumber, output, input)
		{
		}
	}
}
