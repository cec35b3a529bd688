namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Files
{
    /// <summary>
    /// The file commands; they add to the command list of the base builder.
    /// </summary>
    internal class FileCommandBuilder : IFileCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal FileCommandBuilder(CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }
    }
}
