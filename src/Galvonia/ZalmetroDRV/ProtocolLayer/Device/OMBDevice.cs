namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Device
{
    /// <summary>
    /// Drops the telegram on a repeated telegram number or while waiting for power-on; every other
    /// refusal is repeated.
    /// </summary>
    class OMBDevice : DeviceBase
    {

        public OMBDevice( int serialNr, ICommunication protocframer, ProtocolHandler protocolhandler )
            : base( serialNr, protocframer, protocolhandler )
        {


		}

        /// <summary>
        /// This method determines the correct action to take on the defined
        /// NAK reason.
        /// </summary>
        /// <param name="reason">the reason class</param>
        /// <returns></returns>
        protected override DeviceBase.NakAction GetActionForNak( NakReason reason )
        {
            switch( reason )
            {
                case NakReason.SAME_TEL_NR:
                case NakReason.WAIT_FOR_POWER_ON:
                    return NakAction.DROP;
                default:
                    return NakAction.REPEAT;
            }
        }
    }
}
