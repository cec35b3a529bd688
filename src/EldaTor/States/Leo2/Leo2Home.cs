using System;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
	/// <summary>
	/// Represents the State of Leo2 sitting in standbymode waiting for user input.
	/// </summary>
	internal class Leo2Home : Leo2SCState
	{
		private Menu _menu = new Menu();

		public Leo2Home(Device dev):base(dev)
		{
		}

		protected override void On_Load(object sender, EventArgs e)
		{
			ShowMenu();
		}

        /// <summary>
        /// The Bluetooth entry is shown only on devices flagged HasBluetooth during power-on.
        /// </summary>
        private void ShowMenu()
        {
            AlroVo.ZalmetroLog.WriteLine("Leo2Home");
            if (_eldaTorDevice.HasBluetooth)
                _menu.header(Commands, "Leo2plus Menu");
            else
                _menu.header(Commands, "Leo2 Menu");
            _menu.incLine(Commands, 0);
            Commands.PrintText("1 ... Rangecheck");
            _menu.incLine(Commands, 1);
            Commands.PrintText("2 ... Keyboardtest");
            _menu.incLine(Commands, 1);
            Commands.PrintText("3 ... System Fonts");
            if (_eldaTorDevice.HasBluetooth)
            {
                _menu.incLine(Commands, 1);
                Commands.PrintText("4 ... Bluetooth");
            }
            // Requests one key; the reply arrives as KEYB_STRING_INSTR.
            Commands.GetString(1, true, 10, true, 1);
            Device.Transmit();

        }

        protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
		{
            if ( e.Telegram.Instruction == GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
			{
				// Byte 1 is the key code; 18, 19, 20 and 14 are the keys for menu items 1 to 4.
				switch (e.Telegram.Data.RawData[1])
				{
					case 18:
						IOMState newstate = new Leo2Rangecheck(_eldaTorDevice);
						newstate.Execute(this);
						break;
					case 19:
						GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState keyboardstate = new Leo2KeyboardTest( _eldaTorDevice);
						keyboardstate.Execute(this);
						break;
					case 20:
						GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState fontstate = new Leo2FontViewer(_eldaTorDevice);
						fontstate.Execute(this);
						break;
					case 14:
                        // Key 14 is ignored on non-Bluetooth devices because that item is not
                        // shown, so the menu is redrawn.
                        if (_eldaTorDevice.HasBluetooth)
                        {
                            IOMState bluetoothstate = new Leo2Bluetooth(_eldaTorDevice);
                            bluetoothstate.Execute(this);
                        }
                        else
                        {
                            ShowMenu();    
                        }
						break;
					default:
						// Any other key redraws the menu so input is requested again.
						ShowMenu();
						break;
				}
			}
		}
	}
}
