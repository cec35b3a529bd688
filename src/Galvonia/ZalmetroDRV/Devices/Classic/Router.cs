using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
	/// <summary>
	/// Interface to a Zalmetro Router device
	/// </summary>
	internal class Router : RoutingDevice
	{
        public Router(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.ROUTER, serialNumber, output, input)
		{
		}
	}
}
