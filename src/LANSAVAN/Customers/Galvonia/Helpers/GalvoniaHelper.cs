using System;

namespace LANSAVAN.Customers.Galvonia.Helpers
{
    class GalvoniaHelper
    {
        /// <summary>
        /// Esscape character for Galvonia commands
        /// </summary>
        public const Byte ESCAPESEQUENCE = 27;
        /// <summary>
        /// Firmware data sequence command
        /// </summary>
        public const Byte FIRMWAREDATASEQUENCE = 251;
        /// <summary>
        /// Firmware write sequence command
        /// </summary>
        public const Byte FIRMWAREWRITESEQUENCE = 252;
        /// <summary>
        /// turn on compression
        /// </summary>
        public const Byte FIRMWARECOMPRESSIONON = 1;
        /// <summary>
        /// turn off compression
        /// </summary>
        public const Byte FIRMWARECOMPRESSIONOFF = 0;
        /// <summary>
        /// Message box
        /// </summary>
        public const Byte MESSAGEBOX = 146;
        public const Byte FIRMWAREUPDATEFINISHED = 253;
        /// <summary>
        /// Firmware download locations
        /// </summary>
        public enum FirmewareLocations
        {
            /// <summary>
            /// These are firmware addresses above 0xFFFF, so the enum keeps its default int type
            /// rather than Byte like the command constants.
            /// </summary>
            FONT = 0x14000,
            DESKTOP = 0x08000,
            BLY_Files = 0x3F000,
            /// <summary>
            /// The ONLINE parts are not numbered in address order; Part3 lies lowest and Part2
            /// highest.
            /// </summary>
            ONLINE_Part1 = 0x28000,
            ONLINE_Part2 = 0x38000,
            ONLINE_Part3 = 0x20000,
        };
    }
}
