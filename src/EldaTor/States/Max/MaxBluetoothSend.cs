using System.Collections.Generic;
using System.Text;


using AlroVo;
using GALVONIA.ZalmetroDRV.FunctionLayer;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic;
using GALVONIA.ZalmetroDRV.Utils;
using OMStateMachine = GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;


namespace EldaTor.States.Max
{
    /// <summary>
    /// Sends image A then image B to the belt printer in chunks, then prints both; each step waits
    /// for a handheld answer, watched by a timer.
    /// </summary>
    internal class MaxBluetoothSend : MaxSCState, IZalmetroTimerUser
    {
        #region Data
        Menu _menu = new Menu();
        private ClassicBluetoothHelper _helper = null;
        private bool _abort = false;
        private bool _didPrinting = false;
        /// <summary>
        /// Filled by DefineImage with one command per chunk; _offset is the next chunk to send.
        /// </summary>
        List<byte[]> _sendCommands = new List<byte[]>();
        int _offset = 0;
        /// <summary>
        /// -1 so the first chunk, at 0%, always counts as a percent change and updates the screen.
        /// </summary>
        int _percent = -1;
        byte _nrImage = 1;
        #endregion


        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device object</param>
        public MaxBluetoothSend(Device dev)
            : base(dev)
        {   
        }
        #endregion

        #region Button handling functions
        private void SendImage(int nrImage, string pathImage)
        {
            ZalmetroLog.WriteLine("Send image "+nrImage+": "+pathImage+" _abort=" + _abort);
            _nrImage = (byte)nrImage;
            string error = _helper.DefineImage(_nrImage, pathImage, ref _sendCommands);
            // A bad image ends the download at once and lifts the shutdown block set in On_Load.
            if(!string.IsNullOrEmpty(error))
            {
                ZalmetroLog.WriteLine("beltprinter image is not valid: " + error);
                IOMState s = new Max.MaxMessageBox(_eldaTorDevice, "Download Images", error, new Max.MaxBluetooth(_eldaTorDevice));
                s.Execute(this);
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false,EldaTor.ShutDownAction.Allow);
            }
            else if(!_abort)
            {
                // The printer is opened and cleared only before image 1, so image 2 goes into the
                // same session.
                if(_nrImage == 1)
                {
                    Commands.BeltPrinter.Open();
                    Commands.BeltPrinter.ClearBuffer();
                }
                _offset = 0;
                _percent = -1;
                SendNext();
            }
        }

        private void SendNext()
        {
            ZalmetroLog.WriteLine("SendNext(): _offset=" + _offset+" _sendCommands.Count="+_sendCommands.Count);

            // Sends chunks until the rounded percent changes, then stops and asks for the keyboard
            // buffer; the short KEYB_STRING answer calls SendNext again. This paces sending to the
            // handheld's replies.
            while(_offset < _sendCommands.Count)
            {
                if(_abort)
                {
                    ZalmetroLog.WriteLine("Sending beltprinter-image-data to device has been aborted by user");
                    break;
                }

                double percent = ((double)_offset * 100) / _sendCommands.Count;
                // Example: chunk 3 of 40 gives 7.5, rounded up to 8.
                int curpercent = (int)System.Math.Ceiling(percent);

                Commands.SendSequence(_sendCommands[_offset]);
                _offset++;

                if(curpercent != _percent)
                {
                    _percent = curpercent;
                    // Each image fills half of the total: image 2 at 50% shows 25 + 50 = 75.
                    _eldaTorDevice.Progress = (int)System.Math.Ceiling(percent / 2 + 50 * (_nrImage - 1));

                    // Image 2's progress line is drawn 13 pixels below image 1's.
                    Commands.Locate(0, 115 + (_nrImage - 1) * 13, Orientation.Graphic);
                    Commands.PrintText("Image " + _nrImage + " ... " + _percent + "%");

                    // After the last chunk no reply is requested; the completion branch below runs
                    // at once.
                    if(_offset < _sendCommands.Count)
                    {
                        Commands.GetKeybordBuffer();
                        Device.Transmit();

                        ZalmetroTimer.Watch(this, 5000, 1);
                    }
                    break;
                }
            }

            ZalmetroLog.WriteLine("_offset=" + _offset + " sendCommands.Count=" + _sendCommands.Count + " _abort=" + _abort );
            if(_offset >= _sendCommands.Count && !_abort)
            {
                ZalmetroLog.WriteLine("Fully sent image " + _nrImage);
                if(_nrImage == 1)
                {
                    SendImage(2, EldaTor.printerImageB);
                }
                else
                {
                    Commands.BeltPrinter.PrintOutJob("Step 2: belt printer image data to belt printer", "abort", System.Text.Encoding.ASCII);
                    Device.Transmit();
                    // Timer arg 2 marks the wait for the printer to store the images; storing can
                    // take up to 100 s.
                    ZalmetroTimer.Watch(this, 100000, 2);
                }
            }
        }
        #endregion

        #region handleReceivedTelegramType0 (MaxSCState)
        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if ((e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR))
            {
                // A reply with fewer than 3 bytes is the keyboard-buffer answer with no key, used
                // as the signal to send the next batch.
                if (e.Telegram.Data.RawData.Length < 3)
                {
                    ZalmetroLog.WriteLine("e.Telegram.Data.RawData.Length=" + e.Telegram.Data.RawData.Length + " - continue sending image");
                    SendNext();
                }
                else
                {
                    byte key = e.Telegram.Data.RawData[2];
                    switch (key)
                    {
                        case 110: // abort
                            {
                                ZalmetroLog.WriteLine("User aborted sending image-data to Max");
                                ZalmetroTimer.StopWatching(this);
                                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                                // Set before changing screens so a later SendNext stops without
                                // sending more.
                                _abort = true;
                                Commands.BeltPrinter.ClearBuffer();
                                Device.Transmit();

                                OMStateMachine.IOMState s = new MaxBluetooth(_eldaTorDevice);
                                s.Execute(this);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            else if ((e.Telegram.Instruction == Type0_Instruction.BLUETOOTH_INSTR)
                     && (e.Telegram.Data.RawData.Length > 3))
            {
                if (e.Telegram.Data.RawData[3] == 0) // successfull ACK
                {
                    ZalmetroLog.WriteLine("Bluetooth successfull. _didPrinting=" + _didPrinting);
                    // The first success answers the storing job and starts the test print; the
                    // second answers the print and ends the download.
                    if(_didPrinting)
                    {
                        ZalmetroTimer.StopWatching(this);
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                        LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);

                        OMStateMachine.IOMState s = new Max.MaxBluetooth(_eldaTorDevice);
                        s.Execute(this);
                    }
                    else
                    {
                        ZalmetroLog.WriteLine("Step 3: Print the images");
                        Commands.BeltPrinter.ClearBuffer();

                        Commands.BeltPrinter.PrintText("Stored Image 1", System.Text.Encoding.ASCII);
                        Commands.BeltPrinter.PrintStoredImage(0, 1);

                        Commands.BeltPrinter.PrintText("Stored Image 2", System.Text.Encoding.ASCII);
                        Commands.BeltPrinter.PrintStoredImage(0, 2);

                        Commands.BeltPrinter.PrintOutJob("Printing images...", "abort", System.Text.Encoding.ASCII);
                        Commands.BeltPrinter.ClearBuffer();
                        Device.Transmit();
                        _didPrinting = true;
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.printing;
                        ZalmetroTimer.Watch(this, 35000, 3);
                    }
                }
                else if(e.Telegram.Data.RawData[3] == 1) // Error reported by belt printer or device
                {
                    ZalmetroLog.WriteLine("Bluetooth-Error received.e.Telegram.Data.RawDataLength=" + e.Telegram.Data.RawDataLength);
                    if (e.Telegram.Data.RawDataLength > 6)
                    {
                        ZalmetroTimer.StopWatching(this);
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                        LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);

                        // Same little-endian code as in MaxBluetooth; 0x10 means the user aborted.
                        int code = e.Telegram.Data.RawData[5] + (e.Telegram.Data.RawData[6]<<8);
                        
                        if (code == 0x10)
                        {
                            ZalmetroLog.WriteLine("User aborted a Blueooth-action");
                            OMStateMachine.IOMState s = new Max.MaxBluetooth(_eldaTorDevice);
                            s.Execute(this);
                        }
                        else
                        {
                            string errortext =  _helper.GetBluetoothErrorText(code);
                            ZalmetroLog.WriteLine("Bluetooth error-text: " + errortext);
                            OMStateMachine.IOMState s = new Max.MaxMessageBox(_eldaTorDevice, "Download images", errortext, new Max.MaxBluetooth(_eldaTorDevice));
                            s.Execute(this);
                        }
                    }
                    else
                    {
                        ZalmetroLog.WriteLine("error-telegram contains no error-code - ignore it!");
                    }
                }
            }
        }
        #endregion

        #region handleOnLoad (MaxSCState)
        protected override void On_Load(object sender, System.EventArgs e)
		{
            Commands.ClearScreen();

            Commands.Locate(0, 20, Orientation.Graphic);
            Commands.PrintText("Step 1:   belt printer image");
            Commands.Locate(40, 33, Orientation.Graphic);
            Commands.PrintText("data to Max");


            Commands.Locate(40, 70, Orientation.Graphic);
            Commands.TouchButton("Abort", 110, true);

            Commands.TouchEnable();
            Device.Transmit();

            _helper = new ClassicBluetoothHelper(ClassicBluetoothHelper.BluetoothDeviceType.Max, Commands);
            ZalmetroLog.WriteLine("Send the first image to device");
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.beltprinterimages;
            // Blocks shutdown while images are downloading; every end path sends Allow again.
            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, true, false, EldaTor.ShutDownAction.Prevent);
            SendImage(1, EldaTor.printerImageA);
        }
        #endregion

        #region IZalmetroTimerUser
        public string LogId => "MaxBluetoothSend" + _eldaTorDevice.Serialnumber.ToString();

        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine("It seems device " + _eldaTorDevice.Serialnumber + " disappeared during Downloading beltprinter-images - callbackArg=" + callbackArg);
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.communication_error;
        }
        #endregion
    }
}
