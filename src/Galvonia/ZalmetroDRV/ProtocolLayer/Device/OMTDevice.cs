using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer.Device
{
    /// <summary>
    /// Differs from OMBDevice only in repeating the telegram while the terminal waits for power-on.
    /// </summary>
    class OMTDevice : DeviceBase
    {
        public OMTDevice( int serialNr, ICommunication protocolFramer, ProtocolHandler ProtocolHandler )
            : base( serialNr, protocolFramer, ProtocolHandler ) { }

        public override void ReceivedTelegramType0( ITelegramType0 data )
        {
            // forward the Message to the basis device 
            base.ReceivedTelegramType0( data );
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
                    return NakAction.DROP;
                default:
                    return NakAction.REPEAT;
            }
        }
    }
}
