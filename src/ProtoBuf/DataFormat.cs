namespace ProtoBuf
{
    /// <summary>
    /// Wire encoding choices; the values are used as indexes, so keep the order.
    /// </summary>
    internal enum DataFormat
    {
        /// <summary>
        /// Uses the default encoding for the data-type
        /// </summary>
        Default,
        /// <summary>
        /// When applied to SignedInteger fields, zigzag variant encoding will be used (this means that -ve numbers are valid, and small magnitude values are more efficient)
        /// </summary>
        ZigZag,
        /// <summary>
        /// When applied to integer-based fields, two's-complement variant encoding will be used
        /// </summary>
        TwosComplement,
        /// <summary>
        /// When applied to integer-based fields, the fixed-length 32-bit and 64-bit interpretations will be used
        /// </summary>
        FixedSize,
        /// <summary>
        /// When applied to sub-message fields, group encoding will be used (meaning: begins with StartGroup, ends with EndGroup)
        /// </summary>
        Group

    }
}
