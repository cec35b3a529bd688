using AlroVo;

using GALVONIA.ZalmetroDRV;
using GALVONIA.ZalmetroDRV.Devices;
using GALVONIA.ZalmetroDRV.FunctionLayer;
using GALVONIA.ZalmetroDRV.Utils;
using OMStateMachine = GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
	/// <summary>
	/// Screen state for the radio range check: each keyboard-string answer from the handheld
	/// triggers the next count refresh, so the loop runs until the user presses the exit key.
	/// </summary>
	internal class Leo2Rangecheck : Leo2SCState
	{

        #region Data

        /// <summary>
        /// Set by a KEYB_INSTR whose first data byte is 0x16; acted on only at the next
        /// KEYB_STRING_INSTR, so the range check finishes its current round before leaving.
        /// </summary>
        private bool _abort;


        // Zugriffsobjekt fuer EldaTor-Funktionen
        private EldaTor _olib = LibManager.EldaTorInstance;

        private RangeCheck rangeCheck = null;
        /// <summary>
        /// Last drawn state of the extended display; starts false so a later switch to true draws
        /// the "MaxDelta =" label.
        /// </summary>
        private bool extendedRangeCheck = false;

        #endregion

        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device object</param>
        public Leo2Rangecheck(Device dev)
            : base(dev)
        {
            rangeCheck = new RangeCheck(dev);
        }  

        #endregion

        #region Private Methods

        /// <summary>
        /// One round of the check: redraw the count, ask for the keyboard buffer so the handheld
        /// answers, then transmit everything in one go.
        /// </summary>
        private void sendChunk()
        {
            Commands.Locate(0, 14, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText(rangeCheck.CountAsText);

            // ... and request keyboard status
            Commands.GetKeybordBuffer();

            SetExtendedRangeCheck();

            Device.Transmit();
        }

        /// <summary>
        /// Draws or blanks the MaxDelta line only when the global extended setting changed since
        /// the last call, so unchanged rounds send no extra text.
        /// </summary>
        private void SetExtendedRangeCheck()
        {
            bool bDisplayWasEmpty = false;

            if (extendedRangeCheck != LibManager.EldaTorInstance.DoExtendedRangeCheck)
            {

                extendedRangeCheck = LibManager.EldaTorInstance.DoExtendedRangeCheck;

                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);

                Commands.Locate(10, 6, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
                if (extendedRangeCheck)
                {
                    Commands.PrintText("MaxDelta =");
                    // The label was just drawn with no value beside it, so force the value to be
                    // printed below even if the max time did not change.
                    bDisplayWasEmpty = true;

                }
                else
                {
                    // Overwrites the old label with spaces, since there is no call to clear one
                    // line.
                    Commands.PrintText("                                                                  ");
                }
                // Restores the large font used for the count; the small font is only for the
                // MaxDelta line.
                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }


            // Reprints the value only when it changed or the label is new, to keep each round's
            // transmission short.
            if (LibManager.EldaTorInstance.DoExtendedRangeCheck == true
                && (rangeCheck.MaxAnswerTimeChanged || bDisplayWasEmpty))
            {
                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);

                Commands.Locate(80, 6, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
                Commands.PrintText(rangeCheck.MaxAnserTimeAsText);

                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }
        }
        #endregion


        #region OMState

        protected override void On_Load(object sender, System.EventArgs e)
        {
            try
            {
                // If the status cannot be set, the screen is not built and the check never starts.
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
            }
            catch (System.Exception ex)
            {
                AlroVo.ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }

            _abort = false;
            Commands.ClearScreen();

            Commands.TransparentKeyMode();

            // Keyboard backlight
            Commands.SendSequence(new byte[] { 0x1B, 0x42, 0x00, 0x00 });

            // Start Keyboard Input
            Commands.SendSequence(new byte[] { 0x1B, 0x58, 0x01, 0x00, 0x00, 0x9f, 0x00, 0x9f, 0x12, 0x00, 0x12, 0x00, 0x00, 0xff });


            Commands.Locate(40, 90, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText("<range check>");


            Commands.Locate(50, 120, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText(" 0 = exit ");


            Commands.Locate(10, 100, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);

            SetExtendedRangeCheck();


            Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);



            Device.Transmit();

            // The first chunk starts the request-answer cycle that handleReceivedTelegramType0
            // keeps going.
            sendChunk();

            rangeCheck.Start();
        }

        internal override void OnUnload()
        {
            base.OnUnload();

            // Null check because OnUnload may run after the field was already cleared.
            if (rangeCheck != null)
                rangeCheck.Stop();

            rangeCheck = null;

        }


        #endregion

        #region Event-Handler
        protected override void handleReceivedTelegramType0(
            object sender,
            ReceivedTelegramType0EventArgs e)
        {

            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                ZalmetroLog.WriteLine("KEYB_STRING_INSTR: " + e.Telegram.ToString());

                if (_abort)
                {
                    rangeCheck.Stop();
                    _eldaTorDevice.Progress = 0;

                    OMStateMachine.IOMState _nextState = new Leo2Home(_eldaTorDevice);
                    _nextState.Execute(this);
                }
                else
                {
                    rangeCheck.CalculateProgress();
                    sendChunk();
                }

            }
            else
                if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR
                    && e.Telegram.Data.RawData.Length > 0)
                {

                    ZalmetroLog.WriteLine("KEYB_INSTR: " + e.Telegram.ToString()+" "+ e.Telegram);

                    // Any other key clears the abort flag, so only the latest key counts.
                    _abort = ((e.Telegram.TelegramData.Length > 0) && (e.Telegram.TelegramData[0] == 0x16));
                }
                else
                {
                    ZalmetroLog.WriteLine("!!KEYB_INSTR_OTHER!!");
                }
        }


        #endregion
    }
}
