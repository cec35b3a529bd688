using System;

namespace GALVONIA.ZalmetroDRV.Devices
{
	/// <summary>
	/// Basic interface for a GALVONIA device.
	/// </summary>
	public interface IDevice
	{
		/// <summary>
		/// Get the device type.
		/// </summary>
		GALVONIADeviceType DeviceType
		{ get; }

		
		/// <summary>
		/// Device S/N.
		/// </summary>
		int SerialNumber
		{
			// Serial number of the device. Repositories index devices by this value, so it must be
			// unique per device.
			get;
		}

		
		/// <summary>
		/// Device Version.
		/// </summary>
		System.Version Version
		{
			get;
		}

		
/// <summary>
		/// Writes the 'reset' cmd to the device. 
		/// </summary>
		/// <returns>True commands succesfully written. False in other case.</returns>
		bool Transmit();

		/// <summary>
		/// Free slot for caller data. The driver does not read it.
		/// </summary>
		object Tag
		{ get; set; }
	}
}
