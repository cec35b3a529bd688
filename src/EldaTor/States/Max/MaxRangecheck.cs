using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Range check screen. It shows a running count and, if extended mode is on, the maximum answer
    /// time, refreshed on each device acknowledgement.
    /// </summary>
    class MaxRangecheck : MaxSCState
    {
        RangeCheck rangeCheck = null;
        private bool _abort = false;
        private EldaTor _olib = LibManager.EldaTorInstance;  
        private bool extendedRangeCheck = false;
                        
        public MaxRangecheck(Device dev) : base(dev)
        {            
            rangeCheck = new RangeCheck(dev);
            
        }

        private void sendChunk()
        {
            Commands.Locate(0, 14, Orientation.Graphic);
            Commands.PrintText(rangeCheck.CountAsText);
            Commands.GetKeybordBuffer();            
            SetExtendedRangeCheck();
            Device.Transmit();
        }

        /// <summary>
        /// The MaxDelta label is redrawn only when the extended setting has changed since the last
        /// call. Each drawing is wrapped in a switch to the small font and back to the large font.
        /// </summary>
        private void SetExtendedRangeCheck()
		{
            bool update = false;
            
            if (extendedRangeCheck != LibManager.EldaTorInstance.DoExtendedRangeCheck)
            {
                extendedRangeCheck = LibManager.EldaTorInstance.DoExtendedRangeCheck;
                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);
                Commands.Locate(10, 0, Orientation.Graphic);
                if (extendedRangeCheck == true)
                {
                    Commands.PrintText("MaxDelta =");
                    update = true;
                }
                else
                {
                    // Spaces overwrite the old label when extended mode is turned off.
                    Commands.PrintText("                                                                  ");                    
                }
                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }

            // The value is redrawn only when it has changed, or when the label has just been
            // drawn.
            if (LibManager.EldaTorInstance.DoExtendedRangeCheck && (rangeCheck.MaxAnswerTimeChanged || update))
            {
                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);
                Commands.Locate(80, 0, Orientation.Graphic);
                Commands.PrintText(rangeCheck.MaxAnserTimeAsText);
                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }

		}

		protected override void On_Load(object sender, EventArgs e)
		{
            // If the status cannot be set, the check never starts.
            try
            {
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
            }
            catch (Exception ex)
            {
                AlroVo.ZalmetroLog.log(AlroVo.ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }

            _abort = false;
            Commands.TouchReset();
            Commands.ClearScreen();
            Commands.TransparentKeyMode();

            Commands.Locate(40, 90, Orientation.Graphic);
            Commands.PrintText("<range check>");            
            Commands.Locate(50, 120, Orientation.Graphic);
            Commands.TouchButton(" Exit ", 100, true);
            Commands.TouchEnable();

            SetExtendedRangeCheck();                                               
            Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            Device.Transmit();

            DateTime start = System.DateTime.Now;

            // The first count is sent before the measurement starts. Later updates follow each
            // keyboard-buffer reply.
            sendChunk();
            rangeCheck.Start();
		}

        /// <summary>
        /// The measurement is stopped and released when leaving by any path, not only through Exit.
        /// </summary>
        internal override void OnUnload()
        {
            base.OnUnload();            
            if(rangeCheck != null)
                rangeCheck.Stop();
            rangeCheck = null;
        }

		protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
			if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
			{
                // A key string with more than one byte, such as the Exit button, ends the check at
                // once. A plain acknowledgement advances the count.
                if (e.Telegram.TelegramData.Length > 1)
                    _abort = true;

                if (_abort)
                {
                    rangeCheck.Stop();
                    _eldaTorDevice.Progress = 0;
                    GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState iOMState = new MaxHome(_eldaTorDevice);
                    iOMState.Execute(this);
                }
                else
                {                    
                    rangeCheck.CalculateProgress();
                    sendChunk();                       
                }
			}
            else if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR)
            {
                _abort = true;
            }
            else
			{
			}
		}        
    }
}
