namespace EldaTor.Columbus { 
    /// <summary>
    /// Columbus models as the upgrade code names them.
    /// </summary>
    public enum ColumbusType
    {
        C300,
        C500,
        C700,
        C700R,
        /// <summary>
        /// The 700 in routing mode, as the driver names it.
        /// </summary>
        C700MASTER = C700R,
    };
}
