namespace UseRadPCInterfaceNamespace
{
    /// <summary>
    /// Values come from the board interface and must match it.
    /// </summary>
    internal enum BOARD_CLASS_TYPE
    {
        /// <summary>
        /// unknown/invalid motherboard class type
        /// </summary>
        BOARD_CLASS_UNKNOWN = 60,
        /// <summary>
        /// IBM Touch
        /// </summary>
        BOARD_CLASS_1550 = 61,
        /// <summary>
        /// IBM PC, AIT/IRTI
        /// </summary>
        BOARD_CLASS_1510 = 62,
        /// <summary>
        /// IBM Multimedia Touch
        /// </summary>
        BOARD_CLASS_1220 = 63,
        /// <summary>
        /// Device Driver Multimedia Touch
        /// </summary>
        BOARD_CLASS_1520 = 64,
        /// <summary>
        /// WS1510 AIT/IRTI
        /// </summary>
        BOARD_CLASS_845 = 65,
        /// <summary>
        /// Argos Multimedia Touch
        /// </summary>
        BOARD_CLASS_1560 = 66,
        /// <summary>
        /// 824 Referenz
        /// </summary>
        BOARD_CLASS_824 = 67,
        /// <summary>
        /// 601 Referenz
        /// </summary>
        BOARD_CLASS_601 = 68,
        /// <summary>
        /// IBM Embedded
        /// </summary>
        BOARD_CLASS_825 = 69,
        /// <summary>
        /// Subsystem of WSAIT rev4
        /// </summary>
        BOARD_CLASS_1515 = 70,

        /// <summary>
        /// Columbus classes; 73 to 77 are not used here.
        /// </summary>
        BOARD_CLASS_COLUMBUS = 71,
        BOARD_CLASS_COLUMBUS_300 = 72,
        /// <summary>
        /// 78 is not next to 72.
        /// </summary>
        BOARD_CLASS_COLUMBUS_500 = 78,
    }
}
