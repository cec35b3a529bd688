using System;

namespace ProtoBuf.Meta
{
    /// <summary>
    /// Delegate type used to provide 
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="ProtoBuf.Meta.LockContentedEventArgs"/> instance containing the event data.</param>
    internal delegate void LockContentedEventHandler(object sender, LockContentedEventArgs args);
}
