using System;
using System.Collections.Generic;
using System.Text;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Represents the State of Leo2 dedicated to sending an image to Leo2 to prepade for printing it.
    /// </summary>
    internal class Leo2BluetoothSend : Leo2SCState, AlroVo.IZalmetroTimerUser
    {
        #region Private fields

        private Menu _menu = new Menu();

        private ClassicBluetoothHelper _helper = null;

        private bool _abort = false;
        private bool _didPrinting = false;

        private List<byte[]> _sendCommands = new List<byte[]>();
        private int _offset = 0;
        private int _percent = -1;
        private byte _nrImage = 1;
        #endregion Private fields

        public Leo2BluetoothSend(Device dev)
            : base(dev)
        {
        }

        /// <summary>
        /// Entry point for each image transfer. If the helper rejects the image, a message box is
        /// shown and the device is released; otherwise sending starts from the first command unless
        /// the user already aborted.
        /// </summary>
        private void SendImage(int nrImage, string pathImage)
        {
            AlroVo.ZalmetroLog.WriteLine("Send image " + nrImage + ": " + pathImage + " _abort=" + _abort);
            _nrImage = (byte) nrImage;
            // DefineImage fills _sendCommands by ref; a non-empty return string is the error text
            // shown to the user.
            string err = _helper.DefineImage(_nrImage, pathImage, ref _sendCommands);
            if (!String.IsNullOrEmpty(err))
            {
                AlroVo.ZalmetroLog.WriteLine("beltprinter image is not valid: " + err);

                GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate = new Leo2MessageBox(_eldaTorDevice, "Download Images", err, new Leo2Bluetooth(_eldaTorDevice));
                newstate.Execute(this);

                _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
            }
            else if (!_abort)
            {
                // The belt printer is opened and its buffer cleared only before the first image,
                // so image 2 is appended to the same session.
                if (_nrImage == 1)
                {
                    Commands.BeltPrinter.Open();
                    Commands.BeltPrinter.ClearBuffer();
                }
                // Reset per image so progress restarts at 0% for the second image.
                _offset = 0;
                _percent = -1;
                SendNext();
            }
        }

        /// <summary>
        /// Sends commands until the rounded percentage changes, then stops and waits for the
        /// device's keyboard reply, which calls this again. This paces the transfer instead of
        /// flooding the device.
        /// </summary>
        private void SendNext()
        {
            AlroVo.ZalmetroLog.WriteLine("SendNext(): _offset=" + _offset + " _sendCommands.Count=" + _sendCommands.Count);

            while (_offset < _sendCommands.Count)
            {
                // Abort pressed?
                if (_abort)
                {
                    AlroVo.ZalmetroLog.WriteLine("Sending beltprinter-image-data to device has been aborted by user");
                    break;
                }

                // Percent is computed before the send, so the first chunk reports 0%. Example:
                // offset 3 of 40 commands gives 7.5, rounded up to 8.
                double percent = (double)_offset * 100 / _sendCommands.Count;
                int rounded = (int)Math.Ceiling(percent);

                Commands.SendSequence(_sendCommands[_offset]);
                _offset++;

                if (rounded != _percent)
                {
                    // Update progressbar
                    _percent = rounded;
                    // Each image fills half the bar: image 1 maps to 0..50 and image 2 to 50..100.
                    // Example: image 2 at 8% gives ceil(4 + 50) = 54.
                    _eldaTorDevice.Progress = (int)(Math.Ceiling(percent / 2 + 50 * (_nrImage - 1)));

                    // Image 1's status line is drawn at y 115 and image 2's at y 128, so both stay
                    // visible.
                    Commands.Locate(0, 115 + (_nrImage - 1) * 13, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
                    Commands.PrintText("Image " + _nrImage + " ... " + _percent + "%");
                    // After the last command no keyboard poll is requested, so control falls
                    // through to the completion check below.
                    if (_offset < _sendCommands.Count)
                    {
                        Commands.GetKeybordBuffer();
                        Device.Transmit();

                        // Listen to device: event will be fired after 5s if we don't get the next signal from the device. In this case communication error will be set.
                        AlroVo.ZalmetroTimer.Watch(this, 5000, 1);
                    }
                    // Leaving the loop here is what makes the transfer wait for the device between
                    // progress steps.
                    break;
                }
            }
            AlroVo.ZalmetroLog.WriteLine("_offset=" + _offset + " sendCommands.Count=" + _sendCommands.Count + " _abort=" + _abort);

            // Runs only once every command is sent. After image 1 it chains to image 2; after
            // image 2 it asks the device to push the data to the belt printer.
            if (_offset >= _sendCommands.Count && !_abort)
            {
                AlroVo.ZalmetroLog.WriteLine("Fully sent image " + _nrImage);
                if (_nrImage == 1)
                {
                    // transfer second image to Leo2
                    SendImage(2, EldaTor.printerImageB);
                    return;
                }
                // The device answers this with a BLUETOOTH_INSTR telegram, handled below while
                // _didPrinting is still false.
                Commands.BeltPrinter.PrintOutJob("Step 2: belt printer image data to belt printer", "abort", Encoding.ASCII);
                Device.Transmit();
                // Listen to device: event will be fired after 100s if we don't get the next signal from the device. In this case communication error will be set.
                AlroVo.ZalmetroTimer.Watch(this, 100000, 2);

            }
        }

        /// <summary>
        /// Handle the user pressing a key. User has to press a key to abort the update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void handleReceivedTelegramType0(object sender, GALVONIA.ZalmetroDRV.Utils.ReceivedTelegramType0EventArgs e)
        {
            // A keyboard reply shorter than 3 bytes is the poll answer and continues sending. A
            // longer one means a key was pressed and aborts the transfer.
            if (e.Telegram.Instruction ==
                GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.KEYB_STRING_INSTR)
            {
                if (e.Telegram.Data.RawData.Length < 3)
                {
                    AlroVo.ZalmetroLog.WriteLine("e.Telegram.Data.RawData.Length=" + e.Telegram.Data.RawData.Length + " - continue sending image");
                    SendNext();
                }
                else
                {
                    AlroVo.ZalmetroLog.WriteLine("User aborted");

                    // stop watching
                    AlroVo.ZalmetroTimer.StopWatching(this);

                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                    // Set before the state change so any SendNext still running stops at its abort
                    // check.
                    _abort = true;

                    Commands.BeltPrinter.ClearBuffer();
                    Device.Transmit();

                    GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate = new Leo2Bluetooth(_eldaTorDevice);
                    newstate.Execute(this);
                }
            }
            else if (e.Telegram.Instruction ==
                GALVONIA.ZalmetroDRV.Utils.Type0_Instruction.BLUETOOTH_INSTR)
            {
                // Byte 3 carries the Bluetooth result: 0 means success and 1 means error.
                if (e.Telegram.Data.RawData.Length > 3)
                {
                    if (e.Telegram.Data.RawData[3] == 0)
                    {
                        AlroVo.ZalmetroLog.WriteLine("Bluetooth successfull. _didPrinting=" + _didPrinting);
                        // The first success follows the image transfer and starts printing. The
                        // second follows the print job and returns to the Bluetooth menu.
                        if (_didPrinting)
                        {
                            GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate;
                            AlroVo.ZalmetroTimer.StopWatching(this);

                            _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                            newstate = new Leo2Bluetooth(_eldaTorDevice);
                            newstate.Execute(this);
                        }
                        else
                        {
                            AlroVo.ZalmetroLog.WriteLine("Step 3: Print the images");
                            Commands.BeltPrinter.ClearBuffer();
                            Commands.BeltPrinter.PrintText("Stored Image 1", Encoding.ASCII);
                            // Slot numbers 1 and 2 match the _nrImage values used in DefineImage.
                            Commands.BeltPrinter.PrintStoredImage(0, 1);
                            Commands.BeltPrinter.PrintText("Stored Image 2", Encoding.ASCII);
                            Commands.BeltPrinter.PrintStoredImage(0, 2);
                            Commands.BeltPrinter.PrintOutJob("Printing images...", "abort", Encoding.ASCII);
                            // must be cleared to work, else message "Send Printout Job 1" appears...
                            Commands.BeltPrinter.ClearBuffer();
                            Device.Transmit();
                            // Marks that the print job was sent, so the next success telegram ends
                            // this state.
                            _didPrinting = true;
                            _eldaTorDevice.Status = global::EldaTor.Device.Stati.printing;
                            AlroVo.ZalmetroTimer.Watch(this, 35000, 3);
                        }
                    }
                    else if (e.Telegram.Data.RawData[3] == 1)
                    {
                        AlroVo.ZalmetroLog.WriteLine("Bluetooth-Error received.e.Telegram.Data.RawDataLength=" + e.Telegram.Data.RawDataLength);
                        // length of error-telegram is 7 - its possible that 2 error-telegrams has been merged by device therefore take only the first
                        if (e.Telegram.Data.RawDataLength > 6)
                        {
                            AlroVo.ZalmetroTimer.StopWatching(this);
                            _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, false, false, EldaTor.ShutDownAction.Allow);
                            // The error code is little-endian: byte 5 is the low byte and byte 6
                            // the high byte.
                            int code = e.Telegram.Data.RawData[5] + (e.Telegram.Data.RawData[6] << 8);
                            // Code 16 is treated as a user abort and returns without a message
                            // box.
                            if (code == 16)
                            {
                                AlroVo.ZalmetroLog.WriteLine("User aborted a Blueooth-action");
                                GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate = new Leo2Bluetooth(_eldaTorDevice);
                                newstate.Execute(this);
                            }
                            else
                            {
                                string errortext = _helper.GetBluetoothErrorText(code);
                                AlroVo.ZalmetroLog.WriteLine("Bluetooth error-text: " + errortext);
                                GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine.IOMState newstate = new Leo2MessageBox(_eldaTorDevice, "Download images", errortext, new Leo2Bluetooth(_eldaTorDevice));
                                newstate.Execute(this);
                            }
                        }
                        else
                        {
                            AlroVo.ZalmetroLog.WriteLine("error-telegram contains no error-code - ignore it!");
                        }
                    }
                }
            }
        }        

        protected override void On_Load(object sender, EventArgs e)
        {
            Commands.ClearScreen();
            Commands.Locate(0, 20, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText("Step 1:   belt printer image");
            Commands.Locate(40, 33, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText("data to Leo2");
            Commands.Locate(0, 70, GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Orientation.Graphic);
            Commands.PrintText("Press any key to abort");

            Device.Transmit();
            _helper = new ClassicBluetoothHelper(ClassicBluetoothHelper.BluetoothDeviceType.Leo2, Commands);
            AlroVo.ZalmetroLog.WriteLine("Send the first image to device");
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.beltprinterimages;
            LibManager.EldaTorInstance.SendActionStartedByDeviceEvent((DeviceHandheld)_eldaTorDevice, true, false, EldaTor.ShutDownAction.Prevent);
            SendImage(1, EldaTor.printerImageA);
        }

        #region IZalmetroTimerUser Members

        public string LogId
        {
            get
            {
                // Includes the serial number so the timer log can tell devices apart.
                return "Leo2BluetoothSend" + _eldaTorDevice.Serialnumber.ToString();
            }
        }

        /// <summary>
        /// Callback args 1, 2 and 3 come from the send, transfer and print watches; all of them are
        /// treated as a lost device.
        /// </summary>
        public void ZalmetroTimerElapsed(int callbackArg)
        {
            AlroVo.ZalmetroLog.WriteLine("It seems device " + _eldaTorDevice.Serialnumber + " disappeared during Downloading beltprinter-images - callbackArg=" + callbackArg);
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.communication_error;
        }

        #endregion
    }
}
