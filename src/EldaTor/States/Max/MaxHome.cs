using System;
using System.Text;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Max
{
	/// <summary>
	/// Main menu. The button ids set here must match the case values in the telegram handler.
	/// </summary>
	class MaxHome : MaxSCState
	{
		private Menu _menu = new Menu();

        public MaxHome(Device dev)
            : base(dev)
        {
		}

		protected override void On_Load(object sender, EventArgs e)
		{
            AlroVo.ZalmetroLog.WriteLine("MaxHome");

            _menu.header(Commands, "MAX Menu");
			_menu.incLine(Commands, 0);

            Commands.TouchButton("Rangecheck", 101, true);
            // The Bluetooth button appears only when the power-on telegram reported Bluetooth.
            // Lines are advanced only for the buttons shown, so the menu has no gaps.
            if (_eldaTorDevice.HasBluetooth)
            {
                _menu.incLine(Commands, 2);
                Commands.TouchButton("Bluetooth", 102, true);
            }
            _menu.incLine(Commands, 2);
            Commands.TouchButton("File Fonts", 104, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("System Fonts", 105, true);
            _menu.incLine(Commands, 2);
            Commands.TouchButton("Quit", 103, true);

            Commands.TouchEnable();

            // GetString makes the device return the touched button id as a KEYB_STRING_INSTR
            // telegram.
            Commands.GetString();
            Device.Transmit();
		}

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
			{
                switch (e.Telegram.Data.RawData[2])
                {
                    case 101:
                        {
                            MaxRangecheck nextState = new MaxRangecheck(_eldaTorDevice);
                            nextState.Execute(this);
                        }
                        break;
                    case 102:
                        {
                            MaxBluetooth nextState = new MaxBluetooth(_eldaTorDevice);
                            nextState.Execute(this);
                        }
                        break;
                    case 104:
                        {
                            MaxFileFonts nextState = new MaxFileFonts(_eldaTorDevice);
                            nextState.Execute(this);
                        }
                        break;
                    case 105:
                        {
                            MaxSystemFontsPage1 nextState = new MaxSystemFontsPage1(_eldaTorDevice);
                            nextState.Execute(this);
                        }
                        break;
                    // Quit (103) and any id not listed here clear the screen.
                    default:
                        {
                            MaxClear nextState = new MaxClear(_eldaTorDevice);
                            nextState.Execute(this);
                        }
                        break;
                }
			}
		}
	}
}
