/*
 * Type 0 telegram, which adds an instruction given both as an enum and as a raw byte, a one-byte
 * telegram number, and its data bytes.
 */
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.Utils
{
    internal interface ITelegramType0 : ITelegram, ISerialization
    {
        Type0_Instruction  Instruction { get; set; }

        byte Type0InstructionAsValue { get; set; }
        byte TelegramNumber { get; set; }
        byte[] TelegramData { get; }
    }
}
