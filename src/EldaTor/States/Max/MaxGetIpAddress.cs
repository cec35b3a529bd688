using System;
using System.Net;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.OMCmdSequences;

namespace EldaTor.States.Max
{
	class MaxGetIpAddress : MaxSCState
	{
        public MaxGetIpAddress(Device eldaTorDevice) : base (eldaTorDevice)
		{
		}

		/// <summary>
		/// Queued commands are flushed first, so the 0x98 address request goes out on its own and
		/// the reply can be matched.
		/// </summary>
		protected override void On_Load(object sender, EventArgs e)
		{
            ClassicDeviceImpl cdi = (ClassicDeviceImpl)_eldaTorDevice.IDevice;
            if (cdi.Commands.CommandList.Count > 0)
            {
                cdi.Transmit();
            }
            cdi.Commands.SendSequence(new byte[1]);
            cdi.Transmit((byte)0x98);                       
		}
        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {            
            byte[] tdata = e.Telegram.Data.RawData;

            // Only a 5-byte reply with a zero status byte is accepted. Bytes 1 through 4 are the
            // IPv4 address in order.
            if (e.Telegram.Type0InstructionAsValue == 0x98 && tdata.Length == 5 && tdata[0] == 0)
            {
                byte[] adr = {tdata[1], tdata[2], tdata[3], tdata[4]};
                IPAddress addr = new IPAddress(adr);

                // A zero first octet is taken to mean a radio link; any other value means a
                // network connection.
                if (tdata[1] == 0)
                    _eldaTorDevice.ConnectionType = GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.RADIO;
                else
                    _eldaTorDevice.ConnectionType = GALVONIA.ZalmetroDRV.HermesManager.ConnectionType.IP;

                _eldaTorDevice.IPAddress = addr;
                
                DeviceHandheld handheld = _eldaTorDevice as DeviceHandheld;
                // Emulated handhelds report no version at power-on, so it is filled in here from
                // the device info.
                if (handheld != null && handheld.IsEmulation == true)
                {
                    handheld.Version = handheld.GetDeviceInfo().FenviviaReleaseVersion;                    
                }
                MaxHome nextState = new MaxHome(_eldaTorDevice);
                nextState.Execute(this);
            }
        }
	}
}
