namespace AlroVo
{
    /// <summary>
    /// Device types of the network; the values are fixed by the protocol and are not contiguous.
    /// </summary>
    internal enum DeviceType
    {
        //Enumerates all Galvonia network compatible devices

        LEO                     = 0x00,     //LEO
        /// <summary>
        /// Handheld types step by 0x20.
        /// </summary>
        LEO_2                   = 0x20,     //LEO 2
        MAX                     = 0x40,     //MAX
        DON                     = 0x80,     //DON
        HERMES                  = 0xE0,     //HERMES
        CAESAR                  = 0x1E0,    //CAESAR
        /// <summary>
        /// Fixed network devices use 0xFF01 and up, apart from the handheld range.
        /// </summary>
        OMT                     = 0xFF01,   //OM-TMinal
        ROUTER                  = 0xFF02,   //Router 1 (a.k.a. OM-Base or OMB )
        OMB                     = 0xFF03,   //OM-Base
        OMB_SLAVE        	    = 0xFF04,   //OM-Base as Slave
        OMB_2                   = 0xFF05,   //OM-Base PPC
	    OMB_3            	    = 0xFF06,	//OM-Base PPC new HW
        /// <summary>
        /// Lies apart from both other ranges.
        /// </summary>
        RF_PRINTERSTATION       = 0x800,    //RF Printer Station
	    /// <summary>
	    /// 0xFFFF marks an unknown device.
	    /// </summary>
	    UNDEFINED               = 0xFFFF
    }
}
