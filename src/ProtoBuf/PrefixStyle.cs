namespace ProtoBuf
{
    /// <summary>
    /// The values are used by number, so keep the order.
    /// </summary>
    internal enum PrefixStyle
    {
        /// <summary>
        /// No length-prefix is used. This can limit usage, in particular with network
        /// data, but allows valid "raw" protocol buffer data.
        /// When used as a dynamic API, this is treated equvialent to Base128
        /// </summary>
        None,
        /// <summary>
        /// Length is stored as a base-128 variant, as per "protobuf-net", "protobuf-java", etc.
        /// </summary>
        Base128,
        /// <summary>
        /// Length is stored little-endian, 32-bit
        /// </summary>
        Fixed32,
        /// <summary>
        /// Length is stored big-endian, 32-bit
        /// </summary>
        Fixed32BigEndian
    }
}
