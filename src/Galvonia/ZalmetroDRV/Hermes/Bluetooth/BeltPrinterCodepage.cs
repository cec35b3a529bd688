namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Codepage index sent to the belt printer as one byte. The values are positions from 0 to 6,
    /// not codepage numbers.
    /// </summary>
    internal enum BeltPrinterCodepage : byte
    {
        /// <summary>
        /// West European and Latin America 
        /// </summary>			
        OEM_850 = 0,

        /// <summary>
        /// Latin 2 (Central and East European) 
        /// </summary>
        OEM_852 = 1,

        /// <summary>
        /// Latin 2 (Central and East European) 
        /// </summary>
        ANSI_Windows_1250 = 2,

        /// <summary>
        /// Cyrillic 
        /// </summary>
        ANSI_Windows_1251 = 3,

        /// <summary>
        /// West European languages 
        /// </summary>
        ANSI_Windows_1252 = 4,

        /// <summary>
        /// Greek 
        /// </summary>
        ANSI_Windows_1253 = 5,

        /// <summary>
        /// Baltic 
        /// </summary>
        ANSI_Windows_1257 = 6
    }
}
