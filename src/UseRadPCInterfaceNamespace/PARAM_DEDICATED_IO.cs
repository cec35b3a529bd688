/*
 * Pairs a dedicated IO pin with a pin state.
 */
namespace UseRadPCInterfaceNamespace
{
    internal struct PARAM_DEDICATED_IO
    {
        public DEDICATED_IO_PIN eDedicatedIoPin;
        public PIN_STATE ePinState;
    }
}
