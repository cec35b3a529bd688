using System;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using static EldaTor.EldaTor;

namespace EldaTor.States.Don
{
	/// <summary>
	/// Summary description for DonFontDownload.
	/// </summary>
	internal class DonFontDownload : DonSCState
	{
        /// <summary>
        /// Set by any plain key telegram; the abort itself only happens on the next keyboard-string
        /// telegram, so the chunk already in flight is finished first.
        /// </summary>
        private bool _abort = false;
        private FontUploader _fup;
        private EldaTor _olib = LibManager.EldaTorInstance;
        private byte[] _buf = new byte[128];

		public DonFontDownload(Device dev) : base(dev)
		{
		}

        /// <summary>
        /// Marks the device busy and holds off shutdown before anything is sent; both are released
        /// again on the completion and abort paths.
        /// </summary>
        override protected void On_Load(object sender, System.EventArgs e)
        {
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.fonts_updating;
            
            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice,true, false, ShutDownAction.Prevent);
            menu();
            // The uploader must exist before the start sequence and the first chunk, because
            // sendChunk reads from it at once.
            openFontFile();
            // Sent once per download, ahead of the first chunk; each chunk then gets its own
            // header in sendChunk.
            Commands.SendSequence(new byte[] {0x1B,0x9A,4,(byte)'F',(byte)'O',(byte)'N',(byte)'T', 5, 1});
            sendChunk();
        }

        private void openFontFile()
        {
            _fup = _olib.uploadFont(_eldaTorDevice.Serialnumber);
        }

        private void menu()
        {
            byte[] gs = new byte[] {
                                       0x1B, 0x43, (byte)'D',(byte)'o',(byte)'w',(byte)'n',(byte)'l',(byte)'o',(byte)'a',(byte)'d',(byte)'i',(byte)'n',(byte)'g',(byte)' ',(byte)'f',(byte)'i',(byte)'l',(byte)'e',0x0D,
                                       (byte)'"',(byte)'c',(byte)'h',(byte)'f',(byte)'o',(byte)'n',(byte)'t',(byte)'.',(byte)'d',(byte)'o',(byte)'n',(byte)'"', (byte)'.',(byte)'.',(byte)'.', 
                                       0x1B, 0x52, 0x0D, 0x1B, 0x84, 0x41, 0x80, 0x00, 0x0D, 
                                       (byte)'(',(byte)'c',(byte)'a',(byte)'n',(byte)' ',(byte)'b',(byte)'e',(byte)' ',(byte)'a',(byte)'b',(byte)'o',(byte)'r',(byte)'t',(byte)'e',(byte)'d',(byte)' ',(byte)'a',(byte)'n',(byte)'y',(byte)' ',(byte)'t',(byte)'i',(byte)'m',(byte)'e',(byte)',',(byte)' ',(byte)'p',(byte)'a',(byte)'r',(byte)'t',(byte)'i',(byte)'a',(byte)'l',(byte)' ',(byte)'d',(byte)'o',(byte)'w',(byte)'n',(byte)'l',(byte)'o',(byte)'a',(byte)'d',(byte)' ',(byte)'w',(byte)'i',(byte)'l',(byte)'l',(byte)' ',(byte)'b',(byte)'e',(byte)' ',(byte)'s', (byte)'u',(byte)'p',(byte)'p',(byte)'o', (byte)'r',(byte)'t',(byte)'e',(byte)'d',(byte)'!',(byte)')', 0x0D, 0x0D,
                                        0x1B, 0x4A, 0x01, 0x1B, 0x8E, 0x02, (byte)'1', 0x10, 0x20, (byte)'A',(byte)'b',(byte)'o',(byte)'r',(byte)'t',(byte)' ', 0x0
                                   };
            Commands.SendSequence(gs);
            // Transmit is needed because SendSequence only queues the bytes.
            _eldaTorDevice.IDevice.Transmit();
        }

        /// <summary>
        /// Sends one chunk per keyboard-string reply, so the terminal paces the transfer. A
        /// negative count from nextChunk means the file is used up and leads back to DonHome.
        /// </summary>
        private void sendChunk()
        {
            int cs = _fup.nextChunk(out _buf);
            if (cs >= 0)
            {
                string t, c;
                Commands.Locate( 0, 6, Orientation.Text);
                // Left-pads to four characters, e.g. 37 becomes "  37"; counts of more than four
                // digits show only their last four.
                t = "    " + cs.ToString();
                c = t.Substring(t.Length - 4);
                Commands.PrintText(c);
                // The header always announces 128 bytes, whatever count nextChunk returned.
                Commands.SendSequence(new byte[] {0x1b, 0x9a, 5, 128});
                Commands.SendSequence(_buf);
                // Asking for the keyboard buffer is what gets the next keyboard-string telegram
                // back, and that telegram drives the next chunk.
                Commands.GetKeybordBuffer();
                _eldaTorDevice.IDevice.Transmit();
            }
            else
            {
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, ShutDownAction.Allow);
                _eldaTorDevice.Progress = 0;
                IOMState state = new DonHome(_eldaTorDevice);            
                state.Execute(this);
            }
        }

        override protected void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            IOMState state;
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (_abort)
                {
                    // Shutdown is allowed again here as well, so the device is not left blocked
                    // after an abort.
                    _fup.abort();
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, ShutDownAction.Allow);
                    state = new DonFileFonts(_eldaTorDevice);
                    state.Execute(this);
                }
                else
                    sendChunk();
            }
            else if (e.Telegram.Instruction == Type0_Instruction.KEYB_INSTR)
            {
                _abort = true;
            }
        }
    }
}
