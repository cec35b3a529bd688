namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// A belt printer. A macro stores its commands on the device, while a job sends them directly.
    /// </summary>
    internal interface IBeltPrinter : IBTService
	{
		/// <summary>
		/// create a new macro
		/// </summary>
		/// <returns>new macro</returns>
		IBeltPrinterMacro CreateBeltPrinterMacro();

		/// <summary>
        /// create a new job, allows commands to be send directly
		/// </summary>
		/// <returns>new job</returns>
		IBeltPrinterJob CreateBeltPrinterJob();
	}
}
