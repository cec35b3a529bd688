/*
 * Represents a classic terminal base device on the shared classic device class, overriding the
 * default instruction so its telegrams carry the router command instruction.
 */
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Devices.Classic
{
    /// <summary>
    /// Interface to a GALVONIA SlaveOMT Device
    /// </summary>
    internal class SlaveOMT : ClassicDeviceImpl
    {
        public SlaveOMT(int serialNumber, IOMCommOut output, IOMCommIn input) :
            base(GALVONIADeviceType.OMT_BASE, serialNumber, output, input, null)
        {
        }

        protected override Type0_Instruction GetDefaultInstruction()
        {
            return Type0_Instruction.ROUTER_CMD_INSTR;
        }
    }
}
