using System.IO;
using System.Text;
using AlroVo;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// Leo2 Bluetooth menu: key 1 downloads the belt-printer images, key 2 prints a test page, and
    /// any other key goes home. A timer catches a device that disappears while printing.
    /// </summary>
    class Leo2Bluetooth : Leo2SCState, IZalmetroTimerUser
    {
        Menu _menu = new Menu();
        ClassicBluetoothHelper _helper = null;

        public Leo2Bluetooth(Device dev) : base(dev) 
        {
            ZalmetroLog.WriteLine("Leo2Bluetooth");
        }

        protected override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            // Byte 2 holds the entered key as ASCII: 49 is '1' and 50 is '2'. Length > 2 makes
            // sure that byte exists.
            if (e.Telegram.Instruction == Type0_Instruction.KEYB_STRING_INSTR && e.Telegram.Data.RawData.Length > 2)
            {
                string msg;
                IOMState omState;
                switch (e.Telegram.Data.RawData[2])
                {
                    case 49:
                        msg = string.Empty;
                        if (Commands.BeltPrinter != null)
                        {
                            // Both images must exist before the download state starts, or a
                            // message box is shown that returns to this menu.
                            if (File.Exists(EldaTor.printerImageA) == true && File.Exists(EldaTor.printerImageB) == true)
                            {
                                omState = new Leo2BluetoothSend(_eldaTorDevice);
                                omState.Execute(this);
                            }
                            else msg = "At least one beltprinter image does not exist!";
                        }
                        else msg = "Cannot find Bluetooth on this device!";
                        if (!string.IsNullOrEmpty(msg))
                        {
                            omState = new Leo2MessageBox(_eldaTorDevice, "Download Images", msg, new Leo2Bluetooth(_eldaTorDevice));
                            omState.Execute(this);
                        }
                        break;
                    case 50:
                        if (Commands.BeltPrinter != null)
                        {
                            _eldaTorDevice.Status = global::EldaTor.Device.Stati.printing;
                            // If no Bluetooth result arrives within 35000 ms, ZalmetroTimerElapsed
                            // marks a communication error.
                            ZalmetroTimer.Watch(this, 35000);
                            Commands.BeltPrinter.Open();
                            Commands.BeltPrinter.ClearBuffer();
                            Commands.BeltPrinter.PrintText("Stored Image 1", Encoding.ASCII);
                            Commands.BeltPrinter.PrintStoredImage(0, 1);
                            Commands.BeltPrinter.PrintText("Stored Image 2", Encoding.ASCII);
                            Commands.BeltPrinter.PrintStoredImage(0, 2);
                            Commands.BeltPrinter.PrintOutJob("Print Test", "---", Encoding.ASCII);
                            Commands.BeltPrinter.ClearBuffer();
                        }
                        break;
                    default:
                        omState = new Leo2Home(_eldaTorDevice);
                        omState.Execute(this);
                        break;
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.BLUETOOTH_INSTR)
            {
                // Byte 3 is the result: 0 means success and 1 means error; other values are
                // ignored.
                if (e.Telegram.Data.RawData[3] == 0)
                {
                    _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                    ZalmetroTimer.StopWatching(this);
                    ZalmetroLog.WriteLine("Received Bluetooth okay");
                    IOMState state = new Leo2Bluetooth(_eldaTorDevice);
                    state.Execute(this);
                }
                else if (e.Telegram.Data.RawData[3] == 1)
                {
                    ZalmetroLog.WriteLine("Received Bluetooth-error. e.Telegram.Data.RawDataLength=" + e.Telegram.Data.RawDataLength);
                    // The error code is a little-endian 16-bit value in bytes 5 and 6, so at least
                    // 7 bytes are needed. For example, 0x10, 0x00 gives 16.
                    if (e.Telegram.Data.RawDataLength > 6)
                    {
                        _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
                        ZalmetroTimer.StopWatching(this);
                        int errorCode = e.Telegram.Data.RawData[5] + (e.Telegram.Data.RawData[6] << 8);
                        // Code 16 is treated as a user abort, so the menu is shown again with no
                        // error box.
                        if (errorCode == 16)
                        {
                            ZalmetroLog.WriteLine("User aborted a Blueooth-action");
                            IOMState state = new Leo2Bluetooth(_eldaTorDevice);
                            state.Execute(this);
                        }
                        else
                        {
                            // _helper is only set in On_Load, so this relies on the menu having
                            // been loaded first.
                            string msg = _helper.GetBluetoothErrorText(errorCode);
                            ZalmetroLog.WriteLine("Bluetooth error-text: " + msg);
                            IOMState state = new Leo2MessageBox(_eldaTorDevice, "Test Print", msg, new Leo2Bluetooth(_eldaTorDevice));
                            state.Execute(this);
                        }
                    }
                    else
                    {
                        ZalmetroLog.WriteLine("Bluetooth error-telegram contains no error-code - ignore it!");
                    }
                }
            }
        }

        protected override void On_Load(object sender, System.EventArgs e)
        {
            _menu.header(Commands, "Leo2 Bluetooth");
            _menu.incLine(Commands, 0);
            Commands.PrintText("1 ... Download Images");
            _menu.incLine(Commands, 1);
            Commands.PrintText("2 ... Print Test");
            _menu.incLine(Commands, 1);
            Commands.PrintText("4 ... Exit");
            // The menu is sent before _helper is created, so Bluetooth errors can only be decoded
            // after this point.
            Commands.GetString(1, true, 10, true, 1);
            Device.Transmit();
            _helper = new ClassicBluetoothHelper(ClassicBluetoothHelper.BluetoothDeviceType.Leo2, Commands);
        }

        #region IZalmetroTimerUser Member
        public string LogId
        {
            // The serial number is part of the ID, so timer log entries can be told apart between
            // devices.
            get { return "Leo2Bluetooth" + _eldaTorDevice.Serialnumber.ToString(); }
        }

        public void ZalmetroTimerElapsed(int callbackArg)
        {
            ZalmetroLog.WriteLine("It seems device " + _eldaTorDevice.Serialnumber + " disappeared during Print-Test");
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.communication_error;
        }
        #endregion
    }
}
