namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.List
{
    /// <summary>
    /// The list commands; they add to the command list of the base builder.
    /// </summary>
    internal class ListCommandBuilder : IListCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal ListCommandBuilder(CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }
    }
}
