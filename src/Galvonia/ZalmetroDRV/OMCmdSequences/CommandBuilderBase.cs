using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences
{
    /// <summary>
    /// Collects the built commands in CommandList; a list set to null is made anew on the next use.
    /// </summary>
    internal abstract class CommandBuilderBase : ICommands
    {
        private ICommandList _commandList;

        public ICommandList CommandList
        {
            get
            {
                if (_commandList == null)
                    _commandList = ProtocolFactory.CreateCommandList();
                return _commandList;
            }
            set { _commandList = value; }
        }

        /// <summary>
        /// Adds a built command to CommandList; the sub-builders add theirs here too.
        /// </summary>
        internal void CommandCreated(ICommand command)
        {
            CommandList.Add(command);
        }

        public ICommand SendSequence(byte[] sequence)
        {
            ICommand command = ProtocolFactory.CreateCommand(sequence);
            CommandCreated(command);
            return command;
        }
    }
}
