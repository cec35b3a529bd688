using System;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using LANSAVAN.Customers.Galvonia.Helpers;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Don
{
    /// <summary>
    /// Summary description for DonRangecheck.
    /// </summary>
    internal class DonRangecheck : DonSCState
    {
        private bool _abort = false;
        private EldaTor _olib = LibManager.EldaTorInstance;
        private RangeCheck rangeCheck = null;
        /// <summary>
        /// Holds the last shown mode, so the label line is redrawn only when the global setting
        /// changes.
        /// </summary>
        private bool extendedRangeCheck = false;

        public DonRangecheck(Device dev) : base(dev)
        {
            rangeCheck = new RangeCheck(dev);
        }

        /// <summary>
        /// Redraws the counter on each keyboard-string reply and asks for the next one, which keeps
        /// the cycle going.
        /// </summary>
        private void sendChunk()
        {
            Commands.Locate(0, 14, Orientation.Graphic);
            Commands.PrintText(rangeCheck.CountAsText);
            Commands.GetKeybordBuffer();
            SetExtendedRangeCheck();

            _eldaTorDevice.IDevice.Transmit();
        }

        private void SetExtendedRangeCheck()
        {
            bool forcePrint = false;

            // Switching mode writes or blanks the "MaxDelta =" label in the small font, then
            // restores the large counter font.
            if (extendedRangeCheck != LibManager.EldaTorInstance.DoExtendedRangeCheck)
            {
                extendedRangeCheck = LibManager.EldaTorInstance.DoExtendedRangeCheck;
                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);
                Commands.Locate(10, 6, Orientation.Graphic);
                if (extendedRangeCheck)
                {
                    Commands.PrintText("MaxDelta =");
                    forcePrint = true;
                }
                else
                {
                    Commands.PrintText("                                                                  ");
                } 
                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }
            // The value is printed only when it changed, or just after the label was drawn.
            if (LibManager.EldaTorInstance.DoExtendedRangeCheck == true && (rangeCheck.MaxAnswerTimeChanged || forcePrint))
            {
                Commands.FontProperty(1, 0, 0, false, 0, 0, 0, false, false, false, false);
                Commands.Locate(80, 6, Orientation.Graphic);
                Commands.PrintText(rangeCheck.MaxAnserTimeAsText);
                Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);
            }
        }

        override protected void On_Load(object sender, EventArgs e)
        {
            // If the status change fails, the screen is not drawn and the range check is not
            // started.
            try
            {
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
            }
            catch (Exception ex)
            {
                ZalmetroLog.log(ZalmetroLog.LogType.Statechange, "Could not change state: " + ex.ToString());
                return;
            }

            _abort = false;

            Commands.TouchReset();
            Commands.ClearScreen();
            Commands.TransparentKeyMode();
            Commands.Locate(35, 90, Orientation.Graphic);
            Commands.PrintText("<range check>");
            Commands.Locate(45, 120, Orientation.Graphic);
            Commands.TouchButton(" Exit ", 100, true);
            Commands.TouchEnable();
            SetExtendedRangeCheck();

            Commands.FontProperty(1, 0, 0, true, 1, 3, 3, false, false, false, false);

            _eldaTorDevice.IDevice.Transmit();

            sendChunk();

            // Started after the first screen has been transmitted.
            rangeCheck.Start();
        }
		
        /// <summary>
        /// Stops the range check on every exit from this state, not only through Exit.
        /// </summary>
        internal override void OnUnload()
        {
            base.OnUnload();
            if (rangeCheck != null)
                rangeCheck.Stop();
            rangeCheck = null;
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            IOMState state;
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                ZalmetroLog.WriteLine("KEYB_STRING_INSTR");
                if (_abort)
                {
                    rangeCheck.Stop();
                    _eldaTorDevice.Progress = 0;
                    state = new DonHome(_eldaTorDevice);
                    state.Execute(this);
                }
                else
                {
                    rangeCheck.CalculateProgress();
                    sendChunk();
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR)
            {
                ZalmetroLog.WriteLine("KEYB_INSTR");
                // Any plain key press marks an abort; it takes effect on the next keyboard-string
                // reply.
                _abort = true;
            }
            else
            {
                ZalmetroLog.WriteLine("!!KEYB_INSTR_OTHER!!");
            }
        }
    }
}
