namespace UseRadPCInterfaceNamespace
{
    /// <summary>
    /// Starts at 70 and counts up by position, so the order must not change.
    /// </summary>
    internal enum STATIC_METRIC_TYPE
    {
        /// <summary>
        /// (UINT)
        /// </summary>
        STATIC_METRIC_MOTHERBOARD_CLASS = 70,
        /// <summary>
        /// (lpTSTR)
        /// </summary>
        STATIC_METRIC_MOTHERBOARD_CLASS_STRING,
        /// <summary>
        /// (UINT)
        /// </summary>
        STATIC_METRIC_BOARD_ASSEMBLY_NUMBER,
        /// <summary>
        /// (UINT) (consists of char max 4)
        /// </summary>
        STATIC_METRIC_BOARD_REVISION,
        /// <summary>
        /// (UINT) (new)
        /// </summary>
        STATIC_METRIC_BOARD_MODIFICATION_LEVEL,
        /// <summary>
        /// (UINT)
        /// </summary>
        STATIC_METRIC_UNIT_SERIAL_NUMBER,
        /// <summary>
        /// (lpTSTR)
        /// </summary>
        STATIC_METRIC_MANUFATURE_DATE_AND_TIME,
        /// <summary>
        /// (UINT) lower limit
        /// </summary>
        STATIC_METRIC_DISPLAY_PRIMARY_BRIGHTNESS_LOWER_LIMIT,
        /// <summary>
        /// (UINT as bool) 1 if the unit ever have reported an encrypting MSR
        /// </summary>
        STATIC_METRIC_ENCRYPTING_MSR_EVER_DETECTED,
        /// <summary>
        /// Which software generation that is required for SW to run (eg. HW OMP9XX require g2 or newer SW)
        /// </summary>
        STATIC_METRIC_REAQUIRED_SOFTWARE_GENERATION,

    }
}
