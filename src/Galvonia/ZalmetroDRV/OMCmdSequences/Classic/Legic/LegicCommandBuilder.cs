namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Legic
{
    /// <summary>
    /// The Legic commands; they add to the command list of the base builder.
    /// </summary>
    internal class LegicCommandBuilder : ILegicCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal LegicCommandBuilder(CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }
    }
}
