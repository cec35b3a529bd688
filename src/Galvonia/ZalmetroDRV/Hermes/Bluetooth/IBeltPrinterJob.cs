using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// A direct print job. Call Close when it has finished.
    /// </summary>
    internal interface IBeltPrinterJob
	{
		/// <summary>
		/// command set to execute on SOL
		/// </summary>
		IBeltPrinterCommands Commands { get; }

		/// <summary>
		/// close the job / macro after finished operation
		/// </summary>
		void Close();

		/// <summary>
		/// job completed event
		/// </summary>
		event EventHandler<BeltprinterEventArgs> Completed;
	}
}
