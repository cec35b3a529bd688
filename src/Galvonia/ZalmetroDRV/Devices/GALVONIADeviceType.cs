namespace GALVONIA.ZalmetroDRV.Devices
{
	/// <summary>
	/// The device types.
	/// </summary>
	public enum GALVONIADeviceType
	{
		/// <summary>
		/// Don
		/// </summary>
		DON = 128,

		// HHT-Devices

		/// <summary>
		/// Classic Leo.
		/// </summary>
		LEO = 0x0000,

		/// <summary>
		/// The LEO 2.
		/// </summary>
		LEO_2 = 0x0020,

		/// <summary>
		/// Classic Max.
		/// </summary>
		MAX = 64,

		/// <summary>
		/// Hermes mobile data terminal.
		/// </summary>
		HERMES = 224,

		/// <summary>
		/// The Sol mobile data terminal.
		/// </summary>
		SOL = 480,

		// Turnaround Devices

		/// <summary>
		/// Omt.
		/// </summary>
		OMT = 65281,

		/// <summary>
		/// The Active Base OMB Router.
		/// </summary>
		ROUTER = 65282,

		/// <summary>
		/// The Active Base OMB.
		/// </summary>
		OMB = 65283,

		/// <summary>
		/// The Active Base OMB Slave.
		/// </summary>
		OMB_SLAVE = 65284,

		/// <summary>
		/// The OMB Router Light.
		/// </summary>
		ROUTER_LIGHT = 65285,

		/// <summary>
		/// The Turnaround-OMT Router.
		/// </summary>
		ROUTER_OMT = 65286,

		/// <summary>
		/// The Turnaround-OMT Base Station
		/// </summary>
		OMT_BASE = 65287,

		/// <summary>
		/// RF Printer
		/// </summary>
		OM_RF_PRINTER = 65288,
		
		/// <summary>
		/// Device type not defined yet.
		/// </summary>
		UNDEFINED = 65535

	}
}
