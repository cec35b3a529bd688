namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing
{
    /// <summary>
    /// The drawing commands; they add to the command list of the base builder.
    /// </summary>
    internal class DrawingCommandBuilder : IDrawingCommands20
    {
        private CommandBuilder _baseCmdBuilder;

        internal DrawingCommandBuilder(CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }
    }
}
