/*
 * A menu screen state draws a header and four touch buttons with codes 100 to 103, enables touch
 * and asks the device for a string reply. It then reacts to the button code that comes back. Codes
 * 100 to 102 re-enter this same state, and any other code, including Exit, goes to DonPowerOn.
 * Each drawing step is followed by Transmit, so the commands reach the device in order.
 */
using System;
using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Devices;
  
namespace EldaTor.States.Don
{
	class DonBluetooth : DonState
	{
		private Device _eldaTorDevice;
		private Menu _menu = new Menu();

		public DonBluetooth(Device dev)
		{
			Console.WriteLine("DonPowerOn");
			_eldaTorDevice = dev;

			// Wiring happens in the constructor, so the base state's Load and type-0 telegram
			// events drive this screen.
			Load += new EventHandler(MaxPowerOn_Load);
			ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(MaxPowerOn_ReceivedTelegramType0);
		}

		void MaxPowerOn_Load(object sender, EventArgs e)
		{
			_menu.header(Commands, "DON Bluetooth");
			this.Device.Transmit();

			//Upload Büdl
			_menu.incLine(Commands, 0);
			Commands.TouchButton("Upload Image", 100, true);
			this.Device.Transmit();
			//Test Image
			_menu.incLine(Commands, 2);
			Commands.TouchButton("Test Image", 101, true);
			this.Device.Transmit();


			//Test Text
			_menu.incLine(Commands, 2);
			Commands.TouchButton("Print Text", 102, true);
			this.Device.Transmit();

			_menu.incLine(Commands, 2);
			Commands.TouchButton("Exit", 103, true);
			this.Device.Transmit();

			Commands.TouchEnable();
			this.Device.Transmit();
			Commands.GetString();
			this.Device.Transmit();
		}

		void MaxPowerOn_ReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
			{
				// Byte 2 of the keyboard-string telegram holds the code given to TouchButton. For
				// example, Exit sends 103, which falls to default and goes to DonPowerOn.
				switch (e.Telegram.Data.RawData[2])
				{
				case 100:
					IOMState state = new DonBluetooth(_eldaTorDevice);
					state.Execute(this);
					break;
				case 101:
					state = new DonBluetooth(_eldaTorDevice);
					state.Execute(this);
					break;
				case 102:
					state = new DonBluetooth(_eldaTorDevice);
					state.Execute(this);
					break;
				
				default:
					state = new DonPowerOn(_eldaTorDevice);
					state.Execute(this);
					break;
				}
			}
		}
	}
}
