using System;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Represents the State of Leo2 dedicated to showing a messagebox.
    /// </summary>
    internal class Leo2MessageBox : Leo2SCState
    {
        #region Private fields
        private string _caption = string.Empty;
		private string _text = string.Empty;
        private IOMState _nextState = null;
        #endregion Private fields

        public Leo2MessageBox(Device dev, string caption, string text, IOMState nextState)
            :base(dev)
        {
            AlroVo.ZalmetroLog.WriteLine("Leo2MessageBox(" + caption + ", " + text + ")");
            _caption = caption;
            _text = text;
            _nextState = nextState;
        }

        /// <summary>
        /// Handle the user pressing a key. The connected user must acknowlegt the message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction ==
                GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_STRING_INSTR
                && e.Telegram.Data.RawData.Length > 2)
            {
                // Only terminator 3 closes the box; other keys are ignored.
                if (e.Telegram.Data.RawData[2] == 3)
                {
                    AlroVo.ZalmetroLog.WriteLine("MessageBox quit by user");
                    // The next state is built by the caller, so the box can return anywhere.
                    _nextState.Execute(this);
                }
            }
        }

        protected override void On_Load(object sender, EventArgs e)
        {
            Commands.ClearScreen();
            Commands.Locate(0, 0, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.MessageBox(_caption, _text);
            Device.Transmit();
        }
    }
}
