/*
 * Signature for handlers told that a value changed, carrying plain EventArgs.
 */
using System;


namespace GALVONIA.Utils.Statistics
{
    internal delegate void ValueChangedEventHandler(object sender, System.EventArgs e);
}
