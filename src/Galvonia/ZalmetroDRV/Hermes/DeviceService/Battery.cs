/*
 * Sends the request that switches on battery notifications and raises BatteryEvent from incoming
 * subsystem commands.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.ProtocolLayer;

namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
	class Battery : IBattery
	{
		private readonly IHermesDevice _device;

		internal Battery(IHermesDevice device)
		{
			this._device = device;
		}

		#region IBattery Members

		/// <summary>
		/// The payload is 0x01, a count, then the values. Null or empty gives {0x01, 0x00}, and
		/// {20, 50} gives {0x01, 0x02, 20, 50}. Values above 100 are rejected before anything is
		/// sent.
		/// </summary>
		public void EnableBatteryEvents(IList<byte> values)
		{
			byte[] b;
			if (values == null || values.Count == 0)
			{
				b = new byte[] { 0x01, 0x00 };
			}
			else
			{
				CheckIfValuesAllowed(values);
				b = new byte[values.Count + 2];
				b[0] = 0x01;
				b[1] = (byte)values.Count;
				values.CopyTo(b, 2);
			}

			_device.Commands.AddCMDBlock(0x00, 0x04, false, ProtocolFactory.CreateCommand(b));
		}

		internal void CheckIfValuesAllowed(IList<byte> values)
		{
			foreach (byte b in values)
			{
				if (b > 100)
					throw new ArgumentException("Value " + b + " not allowed.\nAll values must be between 0 and 100!", "values");
			}
		}
		#endregion

		#region IBattery Members

		public event EventHandler<BatteryEventArgs> BatteryEvent;
		#endregion

		/// <summary>
		/// Commands other than 0x10 are ignored. Byte 1 is passed on as the event value, and byte 2
		/// must be 0 or 1 and becomes the charging flag.
		/// </summary>
		internal void HandleSubsystemCommand(IList<byte> commandData)
		{
			byte cmdNumber = commandData[0];
			if (cmdNumber != 0x10)
				return;

			if (commandData[2] == 0x00 || commandData[2] == 0x01)
			{
				EventHandler<BatteryEventArgs> handler = BatteryEvent;
				if (handler != null)
					handler(_device, new BatteryEventArgs(commandData[1], commandData[2] == 0x01));
			}
			else
				throw new ArgumentException("Did not expect " + commandData[2] + " for Charging only 0x00, or 0x01 are allowed.");
		}

		/// <summary>
		/// Drops every subscriber to BatteryEvent.
		/// </summary>
		internal void Reset()
		{
			BatteryEvent = null;
		}

	}
}
