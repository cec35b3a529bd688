namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
    /// <summary>
    /// All Hermes services currently implemented.
    /// </summary>
    internal enum HermesService
    {
        /// <summary>
        /// Hermes Device Service.
        /// </summary>
        DEVICE = (int)0,
        /// <summary>
        /// Hermes File IO Service.
        /// </summary>
        FILE_IO = (int)1,
        /// <summary>
        /// Hermes Frontend Service.
        /// </summary>
        FRONTEND = (int)2,
        /// <summary>
        /// The command blocks of a widget's event actions (EventItem).
        /// </summary>
        EVENT_ACTIONS = (int)4,
        /// <summary>
        /// Hermes Cryptography Service.
        /// </summary>
        CRYPTOGRAPHY = (int)3,
        /// <summary>
        /// Hermes Logging Service.
        /// </summary>
        LOGGING = (int)7,
        /// <summary>
        /// Hermes Bluetooth Service.
        /// </summary>
        BLUETOOTH = (int)16,
        /// <summary>
        /// Hermes Diagnostics Service.
        /// </summary>
        DIAGNOSTICS = (int)128,
        /// <summary>
        /// Hermes Macros Service.
        /// </summary>
        MACROS = (int)129,
        /// <summary>
        /// Hermes Scripting Service.
        /// </summary>
        SCRIPTING = (int)14,
        /// <summary>
        /// Hermes Maintenance Service.
        /// </summary>
        MAINTENANCE = (int)15,
        /// <summary>
        /// UNKNOWN.
        /// </summary>
        UNKNOWN  = (int)65535
    }
}
