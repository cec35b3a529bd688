/*
 * Marks a Type0 telegram's data as sensitive from its first data byte: the value 253 for tag data,
 * or the lowest bit set for Hermes data. Other instructions are left unchanged.
 */
namespace GALVONIA.ZalmetroDRV.Utils
{
    internal class Type0_Utils
    {
        internal static void CheckAndSetSensitivity(ITelegramType0 tele)
        {
            if (tele.Instruction == Type0_Instruction.TAG_DATA_INSTR)
            {
                if (tele.TelegramData[0] == 253)
                    tele.Data.Sensitive = true;
            }
            else if (tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR)
            {
                if ((tele.TelegramData[0] & 0x01) == 0x01)
                    tele.Data.Sensitive = true;
            }
        }
    }
}
