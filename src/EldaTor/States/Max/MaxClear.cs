using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.FunctionLayer;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.Utils;
using OMStateMachine = GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Max
{
	/// <summary>
	/// Goodbye screen with a single restart button that returns to the home screen.
	/// </summary>
	internal class MaxClear : MaxSCState
    {
        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device obejct</param>
        public MaxClear(Device dev) : base(dev)
        {
        }
        #endregion

        #region handleOnLoad (MaxSCState)
        protected override void On_Load(object sender, System.EventArgs e)
		{
            Commands.TouchReset();

            Commands.ClearScreen();

            Commands.Locate(2, 1, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
            Commands.PrintText("Good Bye...");
			// Each command is sent on its own, so the text shows before the button and touch are
			// set up.
			Device.Transmit();

            Commands.Locate(5, 5, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);

            Commands.TouchButton("restart", 100, true);
            Device.Transmit();

            Commands.TouchEnable();
            Device.Transmit();

            Commands.GetString();
            Device.Transmit();
		}
		#endregion

		#region handleReceivedTelegramType0 (MaxSCState)
		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			
			if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR  && e.Telegram.Data.RawData.Length > 2)
			{
			  	byte  key = e.Telegram.Data.RawData[2];
				switch(key)
				{
					case 100:// restart
					{
                        OMStateMachine.IOMState s = new Max.MaxHome(_eldaTorDevice);
                        s.Execute(this);
						break;
					}
					default:
						// All other keys are ignored, so only the restart button leaves this
						// screen.
						break;
				}
			}
		}
		#endregion

	}
}
