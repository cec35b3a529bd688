namespace ProtoBuf
{
    /// <summary>
    /// The values are used by number, so keep the order.
    /// </summary>
    internal enum ImplicitFields
    {
        /// <summary>
        /// The default behaviour. The normal rules for serialization/inclusion apply.
        /// </summary>
        None,
        /// <summary>
        /// Automatically treats public fields as serializable members, without
        /// the need for [ProtoMember]. This keeps the rules of public vs non-public
        /// (i.e. non-public fields are not serialized by default)
        /// </summary>
        AllPublic,
        /// <summary>
        /// Automatically treats all fields as serializable members, without
        /// the need for [ProtoMember]. This does not affect accessibility checks.
        /// </summary>
        AllFields
    }
}
