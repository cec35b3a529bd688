using System;

namespace ProtoBuf.Meta
{
    /// <summary>
    /// Delegate type used to perform type resolution
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="ProtoBuf.Meta.TypeFormatEventArgs"/> instance containing the event data.</param>
    internal delegate void TypeFormatEventHandler(object sender, TypeFormatEventArgs args);
}
