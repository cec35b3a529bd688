using GALVONIA.ZalmetroDRV.Devices.Classic;
using GALVONIA.ZalmetroDRV.OMCmdSequences;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices
{
    /// <summary>
    /// Creates the driver device for a telegram from an unknown serial number, or for a network
    /// device that the router lists.
    /// The type comes from the power-on (bits 7..5 of data byte 2; a power-on of 5 to 10 bytes is an
    /// OMT) and from the serial number of a network device:
    ///   50000..57999 OMB, 58000..58999 OMT at a router (ROUTER_OMT), 60000..65279 router; the link layer
    /// creates the devices of 50000..58999 when it first sends to them (ProtocolHandler).
    /// </summary>
    internal class DeviceFactory : IDeviceFactory
    {
        public IDevice CreateDevice(ITelegram powerOnTele, IOMCommOut output, IOMCommIn input)
        {
            ITelegramType0 tele = (ITelegramType0)powerOnTele;
            if (tele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR || tele.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
                return CreateDevice(GALVONIADeviceType.ROUTER, tele.SerialNumber, output, input);

            switch (GetDeviceType(tele))
            {
                case GALVONIADeviceType.LEO: return WithCommands(new LeoDevice(tele.SerialNumber, output, input));
                case GALVONIADeviceType.LEO_2: return WithCommands(new Leo2Device(tele.SerialNumber, output, input, tele));
                case GALVONIADeviceType.MAX: return WithCommands(new MaxDevice(tele.SerialNumber, output, input, tele));
                case GALVONIADeviceType.DON: return WithCommands(new DonDevice(tele.SerialNumber, output, input, tele));
                case GALVONIADeviceType.OMT: return WithCommands(new OmtDevice(tele.SerialNumber, output, input));
                default: return null;
            }
        }

        public IDevice CreateDevice(GALVONIADeviceType devType, int serialnumber, IOMCommOut output, IOMCommIn input)
        {
            switch (devType)
            {
                case GALVONIADeviceType.ROUTER: return WithCommands(new Router(serialnumber, output, input));
                case GALVONIADeviceType.ROUTER_LIGHT: return WithCommands(new RouterLight(serialnumber, output, input));
                case GALVONIADeviceType.ROUTER_OMT: return WithCommands(new RouterOMT(serialnumber, output, input));
                case GALVONIADeviceType.OMB:
                case GALVONIADeviceType.OMB_SLAVE: return WithCommands(new OMB(devType, serialnumber, output, input));
                case GALVONIADeviceType.OMT_BASE: return WithCommands(new SlaveOMT(serialnumber, output, input));
                case GALVONIADeviceType.OMT: return WithCommands(new OmtDevice(serialnumber, output, input));
                default: return null;
            }
        }

        /// <summary>
        /// Hands the device the command builder for its type, as the repository does for a Sol.
        /// </summary>
        private static IDevice WithCommands(DeviceImpl device)
        {
            device.CommandsInterface = CommandSequenceBuilder.CreateCommandBuilder(device);
            return device;
        }

        /// <summary>
        /// The handheld type of a power-on, UNDEFINED for any other telegram.
        /// </summary>
        public static GALVONIADeviceType GetDeviceType(ITelegram telegram)
        {
            ITelegramType0 tele = telegram as ITelegramType0;
            if (tele == null || (tele.Instruction != Type0_Instruction.GALVONIA_POWER_ON_INSTR && tele.Instruction != Type0_Instruction.RF_PRINTER_STATUS_INSTR))
                return GALVONIADeviceType.UNDEFINED;
            byte[] data = tele.TelegramData;
            if (data.Length >= 5 && data.Length <= 10)
                return GALVONIADeviceType.OMT;
            if (data.Length < 3)
                return GALVONIADeviceType.UNDEFINED;
            switch (data[2] & 0xE0)
            {
                case 0x00: return GALVONIADeviceType.LEO;
                case 0x20: return GALVONIADeviceType.LEO_2;
                case 0x40: return GALVONIADeviceType.MAX;
                case 0x80: return GALVONIADeviceType.DON;
                case 0xE0: return GALVONIADeviceType.HERMES;
                default: return GALVONIADeviceType.UNDEFINED;
            }
        }

        public static bool IsOMNetworkDevice(GALVONIADeviceType type)
        {
            switch (type)
            {
                case GALVONIADeviceType.OMT:
                case GALVONIADeviceType.ROUTER:
                case GALVONIADeviceType.OMB:
                case GALVONIADeviceType.OMB_SLAVE:
                case GALVONIADeviceType.ROUTER_LIGHT:
                case GALVONIADeviceType.ROUTER_OMT:
                case GALVONIADeviceType.OMT_BASE:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsOMNetworkDevice(int serialNumber)
        {
            return GetNetworkDeviceType(serialNumber) != GALVONIADeviceType.UNDEFINED;
        }

        public static GALVONIADeviceType GetNetworkDeviceType(int serialNumber)
        {
            if (serialNumber >= 50000 && serialNumber <= 57999) return GALVONIADeviceType.OMB;
            if (serialNumber >= 58000 && serialNumber <= 58999) return GALVONIADeviceType.ROUTER_OMT;
            if (serialNumber >= 60000 && serialNumber <= 65279) return GALVONIADeviceType.ROUTER;
            return GALVONIADeviceType.UNDEFINED;
        }
    }

    /// <summary>
    /// The options a classic handheld reports in bits 4..0 of power-on data byte 2.
    /// </summary>
    internal class DeviceOptionsImpl : IDeviceOptions
    {
        public DeviceOptionsImpl(ITelegramType0 powerOnTele)
        {
            byte[] data = powerOnTele.TelegramData;
            byte flags = data.Length > 2 ? data[2] : (byte)0;
            LegicTransponderAvailable = (flags & 0x01) != 0;
            ISOTransponderAvailable = (flags & 0x02) != 0;
            MagneticCardReaderAvailable = (flags & 0x04) != 0;
            BluetoothAvailable = (flags & 0x08) != 0;
            OrderCardAvailable = (flags & 0x10) != 0;
        }

        public bool BluetoothAvailable { get; set; }
        public bool OrderCardAvailable { get; set; }
        public bool MagneticCardReaderAvailable { get; set; }
        public bool ISOTransponderAvailable { get; set; }
        public bool LegicTransponderAvailable { get; set; }
        public bool BarcodeScannerAvailable { get; set; }
    }
}
