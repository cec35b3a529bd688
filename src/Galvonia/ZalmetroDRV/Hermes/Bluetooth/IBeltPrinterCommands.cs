using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
	/// <summary>
	/// Implements all methods to execute all commands of the belt printer.And Encapsulate the bt service
	/// </summary>
    internal interface IBeltPrinterCommands
	{
		/// <param name="distance">Feed per dot line, 8 from &lt;=0..2~ =, 32 from &lt;3..15~ =, 40 from &lt;16..20~ =</param>
        void MarkerFeed(byte distance); 

        /// <param name="distance">Feed size in dot lines, 0 &lt;= distance &gt; 25 </param>
        void PaperFeed(short distance);

		/// <param name="mode"> only two modes are available. the rest of the modes uses the printer profile
		/// row index 6 and 7</param>
		/// <param name="distance">Feed before paper empty check</param>
        void PrintModeSetup(PrintMode mode, byte distance);
        
        /// <summary>
        /// Prints the buffered text and images. The outcome arrives through the job's Completed
        /// event.
        /// </summary>
        void PrintOutJob();

        /// <summary>
        /// Prints an image already on the printer at the given position.
        /// </summary>
        void PrintStoredImage(short xPos, short yPos, int imageNo);

		/// <summary>
        /// Writes one text line to the printer text buffer.
		/// </summary>
		/// <param name="text">Text as one text line. Earch text line is closed with 
		/// a end character</param>
        void PrintText(string text);

        /// <summary>
        /// Kept for older callers. fontType has no effect, so use the overload without it.
        /// </summary>
        [Obsolete("Parameter <fontType> is ignored!")]
        void SelectFont(short xPos, short yPos,
            BeltPrinterFontSize width, BeltPrinterFontSize height,
            BeltPrinterFontType fontType, BeltPrinterFontRotation rotation,
            byte spacing);

        void SelectFont(short xPos, short yPos,
            BeltPrinterFontSize width, BeltPrinterFontSize height,
            BeltPrinterFontRotation rotation, byte spacing);

        /// <summary>
        /// Each byte is one tab position.
        /// </summary>
        void SetTabs(byte[] tabs);

        void SetCodepage(BeltPrinterCodepage codepage);

		/// <summary>
		/// Executes a macro stored on the Belt Printer. The Belt printer module has to
		/// be online when calling this method, otherwise the OMBT_MODULE_OFFLINE error is triggered.
		/// </summary>
		/// <param name="id">Id</param>
        void RunMacro(int id);

		/// <param name="on">True, or other byte: Stay connected over the entire print job, False: Don't stay connected.(Faster, but you need BT Radio)</param>
        void SetBTLinkReleaseTimeout(bool on);

        /// <summary>
        /// Downloads a bitmap to the printer under the given image number.
        /// </summary>
        void DownloadBitmapImage(int imageNo);
	}
}
