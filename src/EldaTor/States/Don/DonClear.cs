/*
 * A farewell screen state resets touch, clears the screen, prints a goodbye text and a single
 * restart button with code 100, then waits for the keyboard string reply. Pressing restart moves
 * to DonHome, and any other code is ignored, so the screen stays.
 */
using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
	class DonClear : DonSCState
	{
		public DonClear(Device dev)
			: base(dev)
		{
		}

		protected override void On_Load(object sender, EventArgs e)
		{
			Commands.TouchReset();
			Commands.ClearScreen();
			Commands.Locate(2, 1, Orientation.Text);
			Commands.PrintText("Good Bye...");
			this.Device.Transmit();

			Commands.Locate(5, 5, Orientation.Text);
			Commands.TouchButton("restart", 100, true);
			this.Device.Transmit();

			Commands.TouchEnable();
			this.Device.Transmit();
			Commands.GetString();
			this.Device.Transmit();
		}

		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			// The length check makes sure byte 2, which holds the button code, exists before it is
			// read.
			if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
			{
				byte defaultButton = e.Telegram.Data.RawData[2];

				switch (defaultButton)
				{
					case 100:
						IOMState state = new DonHome(_eldaTorDevice);
						state.Execute(this);
						break;
				}
			}
		}
	}
}
