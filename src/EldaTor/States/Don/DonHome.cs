using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonHome.
	/// </summary>
	internal class DonHome : DonSCState
	{
		private Menu _menu = new Menu();

		public DonHome(Device dev) : base(dev)
		{
		}

        /// <summary>
        /// Button IDs 101, 104, 105 and 103 must match the cases in handleReceivedTelegramType0.
        /// </summary>
        override protected void On_Load(object sender, EventArgs e)
        {
            ZalmetroLog.WriteLine("DonHome");

            _menu.header(Commands, "Don Menu");

            _menu.incLine(Commands, 0);
            Commands.TouchButton("Rangecheck", 101, true);
            _menu.incLine(Commands, 2);

            Commands.TouchButton("File Fonts", 104, true);
            _menu.incLine(Commands, 2);

            Commands.TouchButton("System Fonts", 105, true);
            _menu.incLine(Commands, 2);

            Commands.TouchButton("Quit", 103, true);

            Commands.TouchEnable();

            // Requests the string input whose reply brings the pressed button code.
            Commands.GetString();
            _eldaTorDevice.IDevice.Transmit();
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            IOMState state;
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (e.Telegram.Data.RawData.Length > 2)
                {
                    switch (e.Telegram.Data.RawData[2])
                    {
                        case 101:
                            state = new DonRangecheck(_eldaTorDevice);
                            state.Execute(this);
                            break;
                        case 104:
                            state = new DonFileFonts(_eldaTorDevice);
                            state.Execute(this);
                            break;
                        case 105:
                            state = new DonSystemFontsPage1(_eldaTorDevice);
                            state.Execute(this);
                            break;
                        // Quit (103) and any unknown code both lead to DonClear.
                        default:
                            state = new DonClear(_eldaTorDevice); 
                            state.Execute(this);
                            break;
                    }
                }
            }
        }
    }
}
