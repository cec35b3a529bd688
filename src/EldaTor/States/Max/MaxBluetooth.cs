using AlroVo;
using GALVONIA.ZalmetroDRV.FunctionLayer;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Utils;
using OMStateMachine = GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Max
{
	/// <summary>
	/// Bluetooth menu: starts the image download or prints a test page with both stored images on
	/// the belt printer.
	/// </summary>
	internal class MaxBluetooth : MaxSCState, IZalmetroTimerUser
	{
        Menu _menu = new Menu();
        private ClassicBluetoothHelper _helper = null;

        #region Creator
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">assigned device object</param>
        public MaxBluetooth(Device dev) : base(dev)
		{
            ZalmetroLog.WriteLine("MaxBluetooth");
        }
        #endregion

        #region handleReceivedTelegramType0 (MaxSCState)
        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
		{
            if ((e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR)
                && (e.Telegram.Data.RawData.Length > 2))
            {
                switch (e.Telegram.Data.RawData[2])
                {
                    case 100:
                        {
                            string error = string.Empty;
                            // BeltPrinter is null when the device has no Bluetooth, so every
                            // printer call is guarded by this check.
                            if (Commands.BeltPrinter != null)
                            {
                                if (System.IO.File.Exists(EldaTor.printerImageA) && System.IO.File.Exists(EldaTor.printerImageB))
                                {
                                    OMStateMachine.IOMState s = new  MaxBluetoothSend(_eldaTorDevice);
                                    s.Execute(this);
                                }
                                else
                                    error = "At least one beltprinter image does not exist!";
                            }
                            else
                                error = "Cannot find Bluetooth on this device!";

                            if (!string.IsNullOrEmpty(error))
                            {
                                // The message box returns to a new instance of this menu after it
                                // is closed.
                                OMStateMachine.IOMState s = new Max.MaxMessageBox(_eldaTorDevice, "Download Images", error, new Max.MaxBluetooth(_eldaTorDevice));
                                s.Execute(this);
                            }
                            break;
                        }
                    case 101:
                        {
                            if (Commands.BeltPrinter != null)
                            {
                                _eldaTorDevice.Status = global::EldaTor.Device.Stati.printing;
                                // If no Bluetooth answer arrives within 35 s, ZalmetroTimerElapsed
                                // marks the device as lost.
                                ZalmetroTimer.Watch(this, 35000);

                                Commands.BeltPrinter.Open();
                                Commands.BeltPrinter.ClearBuffer();

                                Commands.BeltPrinter.PrintText("Stored Image 1", System.Text.Encoding.ASCII);
                                Commands.BeltPrinter.PrintStoredImage(0, 1);

                                Commands.BeltPrinter.PrintText("Stored Image 2", System.Text.Encoding.ASCII);
                                Commands.BeltPrinter.PrintStoredImage(0, 2);

                                Commands.BeltPrinter.PrintOutJob("Print Test", "abort", System.Text.Encoding.ASCII);
                                Commands.BeltPrinter.ClearBuffer();
                            }
                            break;
                        }
                    // Any other key, including Exit (103), goes back to the home screen.
                    default:
                        {
                            OMStateMachine.IOMState s = new Max.MaxHome(_eldaTorDevice);
                            s.Execute(this);
                            break;
                        }
                }
            }
            else if ((e.Telegram.Instruction == Type0_Instruction.BLUETOOTH_INSTR)
                && (e.Telegram.Data.RawData.Length > 3))
            {
                // RawData[3] is the result: 0 means success, 1 means error with a code in bytes 5
                // and 6.
                if (e.Telegram.Data.RawData[3] == 0)
                {
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    ZalmetroTimer.StopWatching(this);

                    ZalmetroLog.WriteLine("Received Bluetooth okay");
                    OMStateMachine.IOMState s = new Max.MaxBluetooth(_eldaTorDevice);
                    s.Execute(this);
                }
                else if(e.Telegram.Data.RawData[3] == 1)
                {
                    ZalmetroLog.WriteLine("Received Bluetooth-error. e.Telegram.Data.RawDataLength=" + e.Telegram.Data.RawDataLength);

                    // Without bytes 5 and 6 there is no code; the timer keeps running, so the
                    // timeout can still fire.
                    if(e.Telegram.Data.RawDataLength > 6)
                    {
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                        ZalmetroTimer.StopWatching(this);
                        // Little-endian 16-bit code, e.g. bytes 0x10, 0x00 give 0x10, the
                        // user-abort code.
                        int code = e.Telegram.Data.RawData[5] + (e.Telegram.Data.RawData[6] << 8);

                        if (code == 0x10)
                        {
                            
                            ZalmetroLog.WriteLine("User aborted a Blueooth-action");
                            OMStateMachine.IOMState s = new Max.MaxBluetooth(_eldaTorDevice);
                            s.Execute(this);
                    }
                        else
                        {
                        
                            // _helper is created in On_Load, which runs before any telegram can
                            // arrive for this screen.
                            string errortext = _helper.GetBluetoothErrorText(code);
                            ZalmetroLog.WriteLine("Bluetooth error-text: " + errortext);
                            OMStateMachine.IOMState s = new Max.MaxMessageBox(_eldaTorDevice, "Test Print", errortext, new Max.MaxBluetooth(_eldaTorDevice));
                            s.Execute(this);
                        }
                    }
                    else
                    {
                        ZalmetroLog.WriteLine("Bluetooth error-telegram contains no error-code - ignore it!");
                    }
                }
            }
		}
		#endregion

		#region handleOnLoad (MaxSCState)
		protected override void On_Load(object sender, System.EventArgs e)
		{
            _menu.header(Commands, "MAX Bluetooth");

            _menu.incLine(Commands, 0);
            Commands.TouchButton("Download Images", 100, true);

            _menu.incLine(Commands, 2);
            Commands.TouchButton("Print Test", 101, true);

            _menu.incLine(Commands, 2);
            Commands.TouchButton("Exit", 103, true);

            Commands.TouchEnable();
            Commands.GetString();
            Device.Transmit();

            // Created after the transmit; the telegram handlers rely on it being set.
            _helper = new ClassicBluetoothHelper(ClassicBluetoothHelper.BluetoothDeviceType.Max, Commands);
        }
        #endregion

        #region IZalmetroTimerUser
        public string LogId => "MaxBluetooth" + _eldaTorDevice.Serialnumber.ToString();

        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine("It seems device "+_eldaTorDevice.Serialnumber+" disappeared during Print-Test");
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.communication_error;
        }
        #endregion
    }
}
