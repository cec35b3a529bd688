using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Shows a caption and text, then moves to the given next state when the user closes the box.
    /// </summary>
    class MaxMessageBox : MaxSCState
    {
        private string _caption = string.Empty;
        private string _text = string.Empty;
        private IOMState _nextState = null;

        public MaxMessageBox(Device dev, string caption, string text, IOMState nextState)
            : base(dev)
        {
            AlroVo.ZalmetroLog.WriteLine("MaxMessageBox(" + caption + ", " + text + ")");
            _caption = caption;
            _text = text;
            _nextState = nextState;
        }

		protected override void On_Load(object sender, EventArgs e)
		{
			Commands.ClearScreen();
			Commands.Locate(0, 0, Orientation.Graphic);
			Commands.MessageBox(_caption, _text);
			Device.Transmit();
		}

		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
			{
				// The value 0x03 in byte 2 is the close key. Any other key leaves the box on
				// screen.
				if (e.Telegram.Data.RawData[2] == 0x03)
				{
					AlroVo.ZalmetroLog.WriteLine("MessageBox quit by user");
					_nextState.Execute(this);
				}
			}
		}
	}
}
