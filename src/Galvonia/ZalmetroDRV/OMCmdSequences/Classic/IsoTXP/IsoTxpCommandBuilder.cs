namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IsoTXP
{
    /// <summary>
    /// The ISO transponder commands; they add to the command list of the base builder.
    /// </summary>
    internal class IsoTxpCommandBuilder : IIsoTxpCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal IsoTxpCommandBuilder(CommandBuilder baseCmdBuilder)
        {
            _baseCmdBuilder = baseCmdBuilder;
        }
    }
}
