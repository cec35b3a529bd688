using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using static GALVONIA.ZalmetroDRV.HermesManager;
using GALVONIA.ZalmetroDRV.Devices.Rubicon;
using System.Net;
using LANSAVAN.Customers.Galvonia.Helpers;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Devices.Classic;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonGetIpAddress.
	/// </summary>
	internal class DonGetIpAddress : DonSCState
	{
		public DonGetIpAddress(Device eldaTorDevice) : base(eldaTorDevice)
		{
	
		}

        override protected void On_Load(object sender, EventArgs e)
		{
			ClassicDeviceImpl classicDev = (ClassicDeviceImpl)_eldaTorDevice.IDevice;
			
			// Flushes commands already queued, so they are not sent together with the 0x98
			// request.
			if(classicDev.Commands.CommandList.Count > 0)
			{
				classicDev.Transmit();
			}

			classicDev.Commands.SendSequence(new byte[] {0x00}); //SendSequence has no transmit anymore,so you have to call transmit from calling class
			// Instruction 0x98 asks for the address; the reply is handled below.
			classicDev.Transmit(0x98);

			return;
		}

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			byte[] rawBytes = e.Telegram.Data.RawData;
			
			// Only a 5-byte 0x98 reply with a leading 0 is accepted. Everything else is ignored,
			// and the state keeps waiting.
			if(e.Telegram.Type0InstructionAsValue == 0x98 &&
				rawBytes.Length == 5 &&
				rawBytes[0] == 0x00)
			{
				byte[] ab = {rawBytes[1], rawBytes[2], rawBytes[3], rawBytes[4]};
				IPAddress ip = new IPAddress(ab);

				// A first address octet of 0 is taken to mean a radio link.
				if (rawBytes[1] == 0)
					_eldaTorDevice.ConnectionType = ConnectionType.RADIO;
				else
					_eldaTorDevice.ConnectionType = ConnectionType.IP;
				
				_eldaTorDevice.IPAddress = ip;

				DeviceHandheld dhand = _eldaTorDevice as DeviceHandheld;
				if (dhand != null)
				{
					// Emulated handhelds report their version through device info, not in the
					// power-on telegram.
					if (dhand.IsEmulation)
					{
						dhand.Version = dhand.GetDeviceInfo().FenviviaReleaseVersion;
					}
				}

				IOMState state = new DonHome(_eldaTorDevice);
				state.Execute(this);
				return;
			}
			else
			{
				return;
			}
		}
        
		
	}
}
