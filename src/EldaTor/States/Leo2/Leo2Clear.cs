using System;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Represents the State of Leo2 after unregistering.
    /// </summary>
    internal class Leo2Clear : Leo2SCState
    {
        public Leo2Clear(Device dev)
            : base(dev)
        {
        }

        protected override void On_Load(object sender, EventArgs e)
        {
			Commands.ClearScreen();
			Commands.Locate(2,1, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
			Commands.PrintText("Good Bye...");
            // Several transmits of cursor moves are sent after the text before input is requested.
            Device.Transmit();
			// change position to be sure the display is cleared
			Commands.Locate(5,5, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
            Device.Transmit();
            Commands.Locate(5,7, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Text);
            Device.Transmit();
            Device.Transmit();
			// Waits for a key string; only ENTER (terminator 100) leaves this state, another key
			// asks for the string again.
			Commands.GetString();
            Device.Transmit();
        }
		protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
		{
			// Byte 2 is the terminator, so at least 3 bytes are required.
			if ( e.Telegram.Instruction ==
				GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_STRING_INSTR &&
				e.Telegram.Data.RawData.Length > 2)
			{
				byte terminator = e.Telegram.Data.RawData[2];
				if (terminator != 100) // did not press ENTER
				{
					Commands.GetString();
					Device.Transmit();
				}
				else
				{
					GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate = new Leo2Home(_eldaTorDevice);
					newstate.Execute(this);
				}
            }
        }
    }
}
