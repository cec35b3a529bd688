using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;

namespace EldaTor.States.Max
{
    /// <summary>
    /// Font download screen: it sends one chunk, waits for the device's keyboard-buffer reply, then
    /// sends the next, until the uploader runs out of chunks or the user aborts.
    /// </summary>
    class MaxFontDownload : MaxSCState
    {
        private bool _abort = false;
        private EldaTor _olib = LibManager.EldaTorInstance;
        private byte[] _buf = new byte[128];
        private FontUploader _fup;               

        public MaxFontDownload(Device dev) : base(dev)
        {
        }

		/// <summary>
		/// The status and the "prevent shutdown" event go out before anything is sent, so the
		/// service treats the device as busy for the whole transfer.
		/// </summary>
		protected override void On_Load(object sender, EventArgs e)
		{
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.fonts_updating;
            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((global::EldaTor.DeviceHandheld)_eldaTorDevice, true, false, EldaTor.ShutDownAction.Prevent);
            menu();            
            openFontFile();

            Commands.SendSequence(new byte[] { 27, 154, 4, 70, 79, 78, 84, 5, 1 });                                            
            // The first chunk is pushed here; every later chunk is triggered by a
            // KEYB_STRING_INSTR reply in the telegram handler.
            sendChunk();            
		}

        private void openFontFile()
        {
            _fup = _olib.uploadFont(Device.SerialNumber);           
        }

        private void menu()
        {
            byte[] seq; 
            seq = new byte[]{ 27, 67, 100, 111, 119, 110, 108, 111, 97, 100, 105, 110, 103, 32, 102, 105, 108, 101, 13, 
                34, 99, 104, 102, 111, 110, 116, 46, 100, 111, 110, 34, 46, 46, 46, 27, 82, 13, 27, 132, 65, 128, 0, 13, 40, 99, 97, 110, 32, 
                98, 101, 32, 97, 98, 111, 114, 116, 101, 100, 32, 97, 110, 121, 32, 116, 105, 109, 101, 44, 32, 112, 97, 114, 116, 105, 97, 
                108, 32, 100, 111, 119, 110, 108, 111, 97, 100, 32, 119, 105, 108, 108, 32, 98, 101, 32, 115, 117, 112, 112, 111, 114, 116, 101, 
                100, 33, 41, 13, 13, 27, 74, 1, 27, 142, 2, 49, 16, 32, 65, 98, 111, 114, 116, 32, 0 };
            Commands.SendSequence(seq);
            Device.Transmit();
        }

        /// <summary>
        /// A negative return from nextChunk means no data is left. The device is then set back to
        /// normal, shutdown is allowed again, progress is cleared and the menu returns.
        /// </summary>
        private void sendChunk()
        {            
            int i = _fup.nextChunk(out _buf);
            if (i >= 0)
            {   
                Commands.Locate(0, 6, Orientation.Text);
                // This right-aligns the count in four columns by left-padding and keeping the last
                // four characters. For example, 7 gives "   7" and 1234 gives "1234".
                string s = "    " + i;
                Commands.PrintText(s.Substring(s.Length - 4));
                
                Commands.SendSequence(new byte[] { 27, 154, 5, 128 });
                Commands.SendSequence(_buf);            
            
                // Requesting the keyboard buffer makes the device answer after it takes the chunk,
                // and that answer drives the next sendChunk.
                Commands.GetKeybordBuffer();
                Device.Transmit();
            }
            else
            {
                //Update erledigt!
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;                
                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((global::EldaTor.DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                 _eldaTorDevice.Progress = 0;

                GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState iOMState = new MaxHome(_eldaTorDevice); 
                iOMState.Execute(this);
            }
        }       

        /// <summary>
        /// A key press only sets the abort flag. The abort is carried out on the next chunk
        /// acknowledgement, so a chunk in flight is never cut off.
        /// </summary>
        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
			{
                if (_abort)
                {
                    // The uploader is told to abort before the state changes, and the same cleanup
                    // as a finished download follows.
                    _fup.abort();
                    //Update erledigt!
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;                    
                    LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((global::EldaTor.DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                    _eldaTorDevice.Progress = 0;
                    GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState iOMState = new MaxFileFonts(_eldaTorDevice);
                    iOMState.Execute(this);
                }
                else
                    sendChunk();               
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
