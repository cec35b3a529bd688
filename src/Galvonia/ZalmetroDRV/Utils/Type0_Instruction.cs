/*
 * Instruction codes of type 0 telegrams. Two pairs of names share a value, and one member gets its
 * value implicitly from its position.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal enum Type0_Instruction
    {
        /// <summary>
        /// Shares 0x08 with the next member, so turning 0x08 back into a name may give either one;
        /// compare values, not names.
        /// </summary>
        HERMES_DATA_INSTR               = 0x08,
        UpdateUserInformation_8         = 0x08,
		ASCII_SCREEN_INSTR              = 0x10,
        KEYB_INSTR                      = 0x20,
		KEYB_STRING_INSTR               = 0x21,
		TAG_DATA_INSTR                  = 0x22,
		SCAN_DATA_INSTR                 = 0x23,
        BLUETOOTH_INSTR                 = 0x24,
		COM_DATA_INSTR                  = 0x28,
        COM_STATUS_INSTR                = 0x29,
		COM_READY_INSTR                 = 0x2A,
		COM_TIMEOUT_INSTR               = 0x2B,
		MACRO_DEFINE                    = 0x2c,
		PROGRAM_KEY_INSTR               = 0x2d,
		/// <summary>
		/// Same value 0x30 as TERMINAL_POWER_ON_INSTR, so the two cannot be told apart once stored.
		/// </summary>
		GALVONIA_POWER_ON_INSTR         = 0x30,
		TERMINAL_POWER_ON_INSTR         = 0x30,
        RF_PRINTER_STATUS_INSTR         = 0x33,
        GALVONIA_POWER_OFF_INSTR        = 0x34,
		ACK_INSTR                       = 0x40,
		NAK_INSTR                       = 0x41,
		HOST_LOGIN_INSTR                = 0x60,
		BOOT_REQUEST                    = 0x63,
		RESET_GALVONIA_INSTR            = 0x65,
		ROUTER_CMD_INSTR                = 0x70,
		XMT_ROUTER_INSTR                = 0x71,

        DATA_INSTR                      = 0x8F,
        FAX_DATA_INSTR                  = 0x90,
		
		/// <summary>
		/// Has no explicit value, so it becomes 0x91, one above FAX_DATA_INSTR; it shifts if a
		/// member is inserted before it.
		/// </summary>
		OM_STATUS_INSTR,
		GET_VERSION_INSTR = 0xF6,
		XMT_VERSION_INSTR = 0xF7, //the same in tele0.h
		XMT_MACRO_CHECKSUM_INSTR = 0xFC,
		/// <summary>
		/// Wider than a byte: an unchecked cast to byte turns 0xffff into 0xFF.
		/// </summary>
		UNKNOWN = 0xffff

    }
}
