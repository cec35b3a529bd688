namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// How Locate reads its coordinates: text columns and rows, or graphic pixels.
    /// </summary>
    internal enum Orientation
    {
        Text,
        Graphic
    }
}
