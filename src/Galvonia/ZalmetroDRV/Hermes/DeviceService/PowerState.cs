namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Powerstate
    /// </summary>
    public enum PowerState
    {
        /// <summary>
        /// power off
        /// </summary>
        POWEROFF = 0,

        /// <summary>
        /// STANDBY
        /// </summary>
        STANDBY = 1,
        
        /// <summary>
        /// WAKEUP
        /// </summary>
        WAKEUP = 2
    }    
}
